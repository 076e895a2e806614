/*
 * Runs two background loops against Bilibili live endpoints for whichever user name is currently
 * in Common.PublicVar.UserInfo. One loop signs in once each time that name changes. The other
 * fetches the current task when the name changes and then sends a heartbeat about once a minute.
 * Both loops poll the shared config flags and stop once Common.PublicVar.IsExit is set. Every
 * response body is appended to a dated log file through SetLog.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RestSharp;


namespace Dal.bi
{
    public class Live
    {
        /// <summary>
        /// Endpoint bases; the heartbeat and task URLs get a random query value appended per
        /// request.
        /// </summary>
        private string heartUrl;
        private string getCurrentTaskUrl;
        private string doSignUrl;

        /// <summary>
        /// Filled from the task response in CurrentTask; they stay 0 until a parse succeeds.
        /// </summary>
        private long getAwardStartTime;
        private long getAwardEndTime;

        /// <summary>
        /// The last user name each loop acted on; comparing against it limits the task fetch and
        /// the sign-in to once per distinct name.
        /// </summary>
        private string loginUsername;
        private string signUsername;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Live()
        {
            this.heartUrl = "http://live.bilibili.com/activity/v1/HeartCenter/heartBeat?_="; //加随机数
            this.getCurrentTaskUrl = "http://live.bilibili.com/freeSilver/getCurrentTask?_=";//加随机数
            this.doSignUrl = "http://live.bilibili.com/sign/doSign";

            getAwardStartTime = 0;
            getAwardEndTime = 0;

            this.loginUsername = "";
            this.signUsername = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            // Background threads do not keep the process alive, so both loops also end when the
            // application closes.
            Thread t1 = new Thread(new ThreadStart(Thread_Sign)) { IsBackground = true };
            t1.Start();

            Thread t2 = new Thread(new ThreadStart(Thread_GetAward))
            {
                IsBackground = true
            };
            t2.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Thread_Sign()
        {
            while (Common.PublicVar.IsExit == false)
            {
                // With the feature off or nobody logged in, it rechecks every 10 seconds instead
                // of every minute.
                if (Common.PubliConfig.LiveAutoSign == false || string.IsNullOrEmpty(Common.PublicVar.UserInfo.UName))
                {
                    Thread.Sleep(10000);
                    continue;
                }
                // Sign() runs again only when the name differs from the last one signed, so the
                // same user is signed once for as long as the name stays unchanged.
                if (signUsername != Common.PublicVar.UserInfo.UName)
                {
                    signUsername = Common.PublicVar.UserInfo.UName;
                    Sign();
                }
                Thread.Sleep(1 * 60 * 1000);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Thread_GetAward()
        {
            while (Common.PublicVar.IsExit == false)
            {
                // Any exception from the task fetch or the heartbeat is swallowed, and the loop
                // sleeps and retries a minute later.
                try
                {
                    if (Common.PubliConfig.LiveAutoGetAward == false || string.IsNullOrEmpty(Common.PublicVar.UserInfo.UName))
                    {
                        Thread.Sleep(10000);
                        continue;
                    }
                    if (loginUsername != Common.PublicVar.UserInfo.UName)
                    {
                        loginUsername = Common.PublicVar.UserInfo.UName;
                        CurrentTask();
                    }
                    // The heartbeat runs on every enabled pass, roughly once per minute, after the
                    // one-time task fetch.
                    Heart();
                }
                catch { }
                Thread.Sleep(1 * 60 * 1000);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetLog(string data)
        {
            try
            {
                // The directory and file names come from format strings decoded from Base64 with
                // code page 28605, with the configured LogDir and the current date substituted.
                string LogDir = string.Format(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("QzpcRGFsXFJ1bnRpbWVcZGV2bTI=")), Common.PubliConfig.LogDir);
                string strpath = string.Format(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("ezB9XHswfS50eHQ=")), LogDir, DateTime.Now.ToString(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("eXktTU0tZGQ="))));
                // The directory is created on demand, so the first write after deletion still
                // succeeds.
                if (!Directory.Exists(LogDir)) Directory.CreateDirectory(LogDir);
                File.AppendAllText(strpath, string.Format(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("ezB9IHsxfQ0K")), DateTime.Now.ToString(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("eXkteXl5eS1NTS1kZCBISDptbTpzcw=="))), data));
                Debug.WriteLine(string.Format("{0} {1}", DateTime.Now.ToString(Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("eXkteXl5eS1NTS1kZCBISDptbTpzcw=="))), data));
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetHttp(string Url)
        {
            RestClient client = new RestClient(Url);
            client.UserAgent = Common.PubliConfig.HTTP_UserAgent;
            client.ReadWriteTimeout = 15000;
            client.Timeout = 15000;
            Uri UrlHost = new Uri(Url);
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json, text/plain, */*");
            request.AddHeader("Referer", string.Format("{0}://{1}/", UrlHost.Scheme, UrlHost.Host));
            // Splits a cookie string such as "a=1; b=2" into the names "a" and "b" with the values
            // "1" and "2". A piece without '=' throws and is skipped by the catch, and pieces
            // whose name contains "Domain" are dropped.
            string[] Cookies = Common.PubliConfig.BilibiliCookie.Split(';');
            for (int i = 0; i < Cookies.Length; i++)
            {
                try
                {
                    string[] Pair = Cookies[i].Split('=');
                    if (Pair[0].Contains("Domain")) continue;
                    request.AddCookie(Pair[0].Trim(), Pair[1].Trim());
                }
                catch { }
            }
            IRestResponse response = client.Execute(request);
            // Returns only the body text, so a failed request is logged just like a real reply.
            return response.Content;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Sign()
        {
            string html = GetHttp(doSignUrl);
            SetLog("[签到] " + html);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Heart()
        {
            // The random double, e.g. "0.5123", makes each URL unique.
            string html = GetHttp(heartUrl + new Random().NextDouble().ToString());

            SetLog("[心跳] " + html);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CurrentTask()
        {
            string html = GetHttp(getCurrentTaskUrl + new Random().NextDouble().ToString());
            try
            {
                // Each field is parsed with a decoded pattern via Common.NewC.GetString. If the
                // first conversion throws, the second is skipped, and any field not reached keeps
                // its previous value.
                getAwardStartTime = Convert.ToInt64(Common.NewC.GetString(html, Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("Ilx0aW1lX3N0YXBcIjpceygxMCl9Ig==")), "UTF-8", false, 0));
                getAwardEndTime = Convert.ToInt64(Common.NewC.GetString(html, Encoding.GetEncoding(28605).GetString(Convert.FromBase64String("Ilx0aW1lX2VuZFwiOlx7KDEwKX0i")), "UTF-8", false, 0));
            }
            catch { }
            // The raw task response is logged whether or not parsing succeeded.
            SetLog(html);
        }
    }
}
