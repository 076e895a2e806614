// Stand-in for the video site that 001_Dal and 002_Common talk to: its api, www, interface,
// bangumi, comment, passport, account and live hosts and a CDN of its own; for the toolbox
// maker's host (app.stats-server.example); and, on a second port, for the helper server that
// Common.SocketClient asks. Runs reach it as an HTTP proxy (http_proxy=http://127.0.0.1:PORT):
// it dispatches on the host and path of each request and computes every answer from
// catalogue.json beside it. Its media are made at start with ffmpeg. The host stub.local lets
// tests read what it recorded (the last captcha text, clicks, live sign-ins and heartbeats,
// the quality last asked for a cid).
// Usage: mono Site.exe PORT [HELPER_PORT]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace Site
{
    class User { public int mid, level, exp, vip, coins, scores, bcoins; public long jointime; public string userid, password, uname, sign; public List<Folder> folders; }
    class Folder { public int fid, media_id; public string name; public List<int> videos; }
    class Video { public int av, mid, plays; public string title, desc, typename, created, kind; public bool api, needLogin, links; public List<Part> parts; }
    class Part { public int cid, seconds; public string name; }
    class Season { public int season_id, media_id, finish, weekday; public string title, evaluate, ctime; public List<Episode> episodes; }
    class Episode { public int ep_id, av, cid; public string title; public bool cidFromPagelist; }
    class Catalogue { public List<User> users; public List<Video> videos; public List<Season> seasons; public Dictionary<string, List<object[]>> comments; }

    class Answer
    {
        public int Status = 200;
        public string Type = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];
        public string FilePath, Location;
        public List<string> Cookies = new List<string>();
        public Answer(string text, string type = null) { Body = Encoding.UTF8.GetBytes(text); if (type != null) Type = type; }
    }

    static class Program
    {
        static Catalogue cat;
        static string mediaDir;
        static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        static readonly object locker = new object();
        static readonly Random random = new Random();
        static readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
        static readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
        static readonly Dictionary<string, string> captchas = new Dictionary<string, string>();
        static readonly HashSet<string> hashes = new HashSet<string>();
        static readonly Dictionary<string, int> qrKeys = new Dictionary<string, int>();
        static readonly Dictionary<string, int> clicks = new Dictionary<string, int>();
        static readonly List<string> liveRecords = new List<string>();
        static readonly Dictionary<string, string> qualities = new Dictionary<string, string>();
        static string lastCaptcha = "";
        static string ffmpegMd5 = "";

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            int helperPort = args.Length > 1 ? int.Parse(args[1]) : 10010;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            cat = json.Deserialize<Catalogue>(File.ReadAllText(Path.Combine(dir, "catalogue.json"), Encoding.UTF8));
            mediaDir = Path.Combine(Path.GetTempPath(), "standin-media");
            MakeMedia();
            using (MD5 md5 = MD5.Create()) using (FileStream fs = File.OpenRead("/usr/bin/ffmpeg"))
                ffmpegMd5 = string.Concat(md5.ComputeHash(fs).Select(b => b.ToString("x2")));

            TcpListener helper = new TcpListener(IPAddress.Loopback, helperPort);
            helper.Start();
            new Thread(() => { while (true) { TcpClient c = helper.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Help(c)); } }) { IsBackground = true }.Start();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            listener.Start();
            Console.WriteLine("stand-in listening on {0}, helper on {1}", port, helperPort);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        static void Run(string exe, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(exe, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>One short clip a part, its audio track, and the cover and face images.</summary>
        static void MakeMedia()
        {
            Directory.CreateDirectory(mediaDir);
            foreach (Video v in cat.videos)
            {
                foreach (Part p in v.parts)
                {
                    string clip = Path.Combine(mediaDir, p.cid + ".mp4");
                    if (!File.Exists(clip))
                        Run("ffmpeg", string.Format("-y -f lavfi -i testsrc=size=160x90:rate=15:duration={0} -f lavfi -i sine=frequency={1}:duration={0} -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest \"{2}\"", p.seconds, 200 + p.cid % 700, clip));
                    string audio = Path.Combine(mediaDir, p.cid + ".m4a");
                    if (!File.Exists(audio)) Run("ffmpeg", string.Format("-y -i \"{0}\" -vn -c:a copy \"{1}\"", clip, audio));
                }
                Image("cover" + v.av, "orange");
            }
            foreach (Season s in cat.seasons) Image("season" + s.season_id, "purple");
            foreach (User u in cat.users) Image("face" + u.mid, "blue");
        }

        static void Image(string name, string colour)
        {
            string file = Path.Combine(mediaDir, name + ".png");
            if (!File.Exists(file)) Run("ffmpeg", string.Format("-y -f lavfi -i color=c={0}:s=64x48 -frames:v 1 \"{1}\"", colour, file));
        }

        static string Cdn(string file) { return "http://cdn.standin.example/" + file; }

        static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                Uri url = req.RawUrl.StartsWith("/") ? new Uri("http://" + req.Headers["Host"] + req.RawUrl) : new Uri(req.RawUrl);
                string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                Answer a = Handle(req.HttpMethod, url, req.Headers["Cookie"] ?? "", body);
                res.StatusCode = a.Status;
                res.ContentType = a.Type;
                foreach (string c in a.Cookies) res.Headers.Add("Set-Cookie", c);
                if (a.Location != null) res.RedirectLocation = a.Location;
                if (a.FilePath != null) SendFile(req, res, a.FilePath);
                else
                {
                    res.ContentLength64 = a.Body.Length;
                    if (req.HttpMethod != "HEAD") res.OutputStream.Write(a.Body, 0, a.Body.Length);
                }
            }
            catch (Exception e) when (!(e is IOException || e is HttpListenerException))
            {
                Console.Error.WriteLine(e);
                try { res.StatusCode = 500; } catch { }
            }
            catch { }
            finally
            {
                try { res.Close(); } catch { }
            }
        }

        /// <summary>Serves a media file, honouring a byte range.</summary>
        static void SendFile(HttpListenerRequest req, HttpListenerResponse res, string file)
        {
            byte[] data = File.ReadAllBytes(file);
            long start = 0, end = data.Length - 1;
            string range = req.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                // Only the forms start-end and start- are read here. HTTP also defines suffix
                // ranges such as bytes=-500 and lists of ranges, but in this stub an empty start
                // makes long.Parse throw, and Serve then answers with status 500.
                string[] r = range.Substring(6).Split('-');
                start = long.Parse(r[0]);
                if (r[1] != "") end = Math.Min(end, long.Parse(r[1]));
                if (start > end) { res.StatusCode = 416; return; }
                res.StatusCode = 206;
                res.Headers.Add("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, data.Length));
            }
            res.Headers.Add("Accept-Ranges", "bytes");
            res.ContentLength64 = end - start + 1;
            if (req.HttpMethod != "HEAD") res.OutputStream.Write(data, (int)start, (int)(end - start + 1));
        }

        /// <summary>The helper: one line "needBigVip\tprovinces\turl", answered with what url gives.</summary>
        static void Help(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string line = new StreamReader(stream, Encoding.UTF8).ReadLine();
                    if (line == null) return; // a probe that only connects
                    string[] request = line.Split('\t');
                    Answer a = Handle("GET", new Uri(request[2]), "", "");
                    stream.Write(a.Body, 0, a.Body.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        static Dictionary<string, string> Pairs(string text, char separator)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string item in text.Split(separator))
            {
                int i = item.IndexOf('=');
                if (i > 0) d[item.Substring(0, i).Trim()] = HttpUtility.UrlDecode(item.Substring(i + 1).Trim());
            }
            return d;
        }

        static string Get(Dictionary<string, string> d, string key) { string v; return d.TryGetValue(key, out v) ? v : ""; }
        static int Int(Dictionary<string, string> d, string key) { int v; int.TryParse(Get(d, key), out v); return v; }
        static string Json(object o) { return json.Serialize(o); }
        static Answer Ok(object data) { return new Answer(Json(new Dictionary<string, object> { { "code", 0 }, { "message", "0" }, { "data", data } })); }
        static Answer Error(int code, string message) { return new Answer(Json(new Dictionary<string, object> { { "code", code }, { "message", message } })); }
        static Answer Page(string html) { return new Answer(html, "text/html; charset=utf-8"); }
        static Video VideoOf(int av) { return cat.videos.FirstOrDefault(v => v.av == av); }
        static User UserOf(int mid) { return cat.users.FirstOrDefault(u => u.mid == mid); }
        static Part PartOf(int cid) { return cat.videos.SelectMany(v => v.parts).FirstOrDefault(p => p.cid == cid); }
        static Video VideoOfCid(int cid) { return cat.videos.FirstOrDefault(v => v.parts.Any(p => p.cid == cid)); }
        static Season SeasonOf(int id) { return cat.seasons.FirstOrDefault(s => s.season_id == id); }
        static Season SeasonOfMedia(int id) { return cat.seasons.FirstOrDefault(s => s.media_id == id); }

        /// <summary>The signed-in user of a request, by its SESSDATA cookie.</summary>
        static User SignedIn(Dictionary<string, string> cookies)
        {
            int mid;
            lock (locker) return sessions.TryGetValue(Get(cookies, "SESSDATA"), out mid) ? UserOf(mid) : null;
        }

        static Answer SignIn(User u, Answer a)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (locker) sessions[token] = u.mid;
            a.Cookies.Add(string.Format("DedeUserID={0}; path=/", u.mid));
            a.Cookies.Add(string.Format("SESSDATA={0}; path=/", token));
            a.Cookies.Add(string.Format("bili_jct={0}; path=/", token.Substring(0, 8)));
            return a;
        }

        static Answer Handle(string method, Uri url, string cookie, string body)
        {
            string host = url.Host.ToLower(), path = url.AbsolutePath;
            Dictionary<string, string> q = Pairs(url.Query.TrimStart('?'), '&');
            Dictionary<string, string> form = Pairs(body, '&');
            Dictionary<string, string> cookies = Pairs(cookie, ';');
            User user = SignedIn(cookies);

            if (host.StartsWith("cdn"))
            {
                string file = Path.Combine(mediaDir, Path.GetFileName(path));
                return File.Exists(file) ? new Answer("") { FilePath = file, Type = "application/octet-stream" } : new Answer("not found", "text/plain") { Status = 404 };
            }
            if (q.ContainsKey("qn")) lock (locker) qualities[Get(q, "cid")] = Get(q, "qn");
            switch (host + path)
            {
                case "api.bilibili.com/x/v2/view": return VideoApi(Int(q, "id"));
                case "api.bilibili.cn/view": return VideoPage(Int(q, "id"), user);
                case "api.bilibili.com/x/web-interface/card":
                    {
                        User up = UserOf(q.ContainsKey("mid") ? Int(q, "mid") : Int(form, "mid"));
                        return up == null ? Error(-404, "用户不存在") : Ok(new { face = Cdn("face" + up.mid + ".png") });
                    }
                case "api.bilibili.com/archive_stat/stat":
                    return new Answer("") { Status = 302, Location = "http://api.bilibili.com/view?aid=" + Int(q, "aid") };
                case "api.bilibili.cn/x/player/playurl": return PlayUrl(Int(q, "cid"), Get(q, "module") == "movie" ? "movie" : "vip");
                case "bangumi.bilibili.cn/player/web_api/playurl": return PlayUrl(Int(q, "cid"), "bangumi");
                case "api.bilibili.com/x/player/playurl": return PlayUrl(Int(q, "cid"), "normal");
                case "interface.bilibili.com/v2/playurl":
                    {
                        int cid = Int(q, "cid");
                        return new Answer(Json(PartOf(cid) == null
                            ? new Dictionary<string, object> { { "code", -404 }, { "msg", "啥都木有" }, { "Data", "" } }
                            : new Dictionary<string, object> { { "code", 0 }, { "msg", "success" }, { "Data", Cdn(cid + ".m4a") } }));
                    }
                case "app.stats-server.example/Analysis/Click":
                    lock (locker)
                    {
                        string key = Get(form, "CID") + "/" + Get(form, "Type");
                        clicks[key] = (clicks.ContainsKey(key) ? clicks[key] : 0) + 1;
                    }
                    return Ok(null);
                case "app.stats-server.example/ffmpeg.md5": return new Answer(ffmpegMd5, "text/plain");
                case "stub.local/clicks": lock (locker) return new Answer((clicks.ContainsKey(Get(q, "key")) ? clicks[Get(q, "key")] : 0).ToString(), "text/plain");
                case "stub.local/quality": lock (locker) return new Answer(qualities.ContainsKey(Get(q, "cid")) ? qualities[Get(q, "cid")] : "", "text/plain");
                case "stub.local/captcha": lock (locker) return new Answer(lastCaptcha, "text/plain");
                case "stub.local/live": lock (locker) return new Answer(Json(liveRecords.Where(r => r.EndsWith(":" + Get(q, "mid"))).ToList()));
            }
            if (host == "comment.bilibili.com") return Comments(path.Trim('/').Replace(".xml", ""));
            if (host == "passport.bilibili.com") return Passport(path, q, form, cookies);
            if (host == "account.bilibili.com" || host + path == "api.bilibili.com/User/getUserInfo") return Account(path, user);
            if (host == "live.bilibili.com") return Live(path, user);
            if (host == "www.bilibili.com" && path.StartsWith("/video/av")) return PartPage(path);
            if (host == "www.bilibili.com" || path.StartsWith("/pgc/") || path == "/x/player/pagelist") return Bangumi(path, q);
            if (path == "/medialist/gateway/base/spaceDetail") return Favourites(q);
            if (path == "/x/space/arc/search") return UpVideos(Int(q, "mid"), q.ContainsKey("pn") ? Int(q, "pn") : 1);
            return new Answer("not found", "text/plain") { Status = 404 };
        }

        static string Options(Video v)
        {
            // The page's option values are plain words: a part whose name is not one is named by its number.
            return string.Concat(v.parts.Select((p, i) => string.Format("<option value='{0}'data-cid='{1}'>",
                System.Text.RegularExpressions.Regex.IsMatch(p.name, "^[a-zA-Z0-9_-]+$") ? p.name : "P" + (i + 1), p.cid)));
        }

        /// <summary>The view API as Data.ParseData reads it; the parts ride along as the page's options.</summary>
        static Answer VideoApi(int av)
        {
            Video v = VideoOf(av);
            if (v == null) return Error(-404, "视频不存在");
            if (!v.api) return Error(-500, "解析失败");
            if (v.needLogin) return Error(-403, "请求错误，请使用其他工具来解析"); // the cookie-less API can't serve it: the code falls back to the page
            User up = UserOf(v.mid);
            string text = Json(new Dictionary<string, object> {
                { "code", 0 }, { "title", v.title }, { "desc", v.desc }, { "author", up.uname }, { "mid", up.mid }, { "face", Cdn("face" + up.mid + ".png") },
                { "created_at", v.created }, { "pic", Cdn("cover" + v.av + ".png") }, { "typename", v.typename }, { "pages", Options(v) } });
            return new Answer(text.Replace("\\u0027", "'").Replace("\\u003c", "<").Replace("\\u003e", ">"));
        }

        /// <summary>The video's web page, the fallback that Data.ParseData reads when the API fails.</summary>
        static Answer VideoPage(int av, User user)
        {
            Video v = VideoOf(av);
            if (v == null) return Page("<html><head><title>视频不见了</title></head><body>视频不见了</body></html>");
            if (v.needLogin && user == null) return Page("<html><body>请先登录</body></html>");
            User up = UserOf(v.mid);
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><head><title data-vue-meta=\"true\">{0}_bilibili_哔哩哔哩_哔哩哔哩 (゜-゜)つロ 干杯~-bilibili</title>\n", HttpUtility.HtmlEncode(v.title));
            html.AppendFormat("<meta name=\"description\" content=\"{0}\" />\n", HttpUtility.HtmlEncode(v.desc));
            html.AppendFormat("<meta name=\"keywords\" content=\"{0},{1}\" />\n", HttpUtility.HtmlEncode(v.title), v.typename);
            html.AppendFormat("<meta itemprop=\"author\" name=\"author\" data-vue-meta=\"true\" content=\"{0}\">\n</head><body>\n", up.uname);
            html.AppendFormat("<li class=\"v-crumbs__item\"><a href=\"//www.bilibili.com/\">&nbsp;\n<li class=\"v-crumbs__item\"><a href=\"//www.bilibili.com/v/{0}/\">&nbsp;\n<li class=\"v-crumbs__item\"><a href=\"//www.bilibili.com/v/{0}/{0}/\">&nbsp;\n", v.typename);
            html.AppendFormat("<div class=\"layout-bd clearfix\" style=\"background-image: url(//cdn.standin.example/cover{0}.png@560w_1050w_1c_100q.png)\"></div>\n", v.av);
            // A page lists its parts as options, or as links to each part's own page.
            html.Append(v.links ? string.Concat(v.parts.Select((p, i) => string.Format("<a target=\"_blank\" href=\"/video/av{0}/index_{1}.html\" title=\"{2}\">\n", v.av, i + 1, HttpUtility.HtmlEncode(p.name))))
                : "<select>" + Options(v) + "</select>\n");
            html.AppendFormat("<script>var state = {{\"aid\":{0},\"owner\":{{\"mid\":{1},\"name\":\"{2}\"}}}}</script></body></html>", v.av, up.mid, up.uname);
            return Page(html.ToString());
        }

        /// <summary>A part's own page (/video/avN/index_K.html): its player names the cid.</summary>
        static Answer PartPage(string path)
        {
            string[] s = path.Substring(9).Split('/');
            Video v = VideoOf(int.Parse(s[0]));
            int k = s.Length > 1 && s[1].StartsWith("index_") ? int.Parse(s[1].Substring(6).Replace(".html", "")) : 1;
            if (v == null || k < 1 || k > v.parts.Count) return new Answer("not found", "text/plain") { Status = 404 };
            return Page(string.Format("<html><body><embed flashvars=\"cid={0}&aid={1}\"></body></html>", v.parts[k - 1].cid, v.av));
        }

        /// <summary>A playurl answer: the durls of a cid, from the one endpoint that serves its kind.</summary>
        static Answer PlayUrl(int cid, string kind)
        {
            Video v = VideoOfCid(cid);
            Part p = PartOf(cid);
            if (v == null || v.kind != kind)
                return new Answer("<?xml version=\"1.0\" encoding=\"UTF-8\"?><video><result>error</result><message>视频不存在</message></video>", "text/xml; charset=utf-8");
            long size = new FileInfo(Path.Combine(mediaDir, cid + ".mp4")).Length;
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><video><result>suee</result>");
            if (kind == "vip") xml.Append("<div class=\"hidden\"></div>");
            xml.AppendFormat("<timelength>{0}</timelength><format>mp4</format>\n<durl>\n<order>1</order>\n<length>{0}</length>\n<size>{1}</size>\n", p.seconds * 1000, size);
            xml.AppendFormat("<url><![CDATA[{0}]]></url>\n", Cdn(cid + ".mp4"));
            foreach (string h in new[] { "gone.standin.example", "cdn.standin.example", "cdn2.standin.example" }) // the first mirror is down
                xml.AppendFormat("<backup_url>\n<url><![CDATA[http://{0}/{1}.mp4]]></url>\n</backup_url>\n", h, cid);
            xml.Append("</durl></video>");
            return new Answer(xml.ToString(), "text/xml; charset=utf-8");
        }

        static Answer Comments(string id)
        {
            int cid;
            int.TryParse(id, out cid);
            List<object[]> list;
            if (!cat.comments.TryGetValue(cid.ToString(), out list) && PartOf(cid) == null)
                return new Answer("<?xml version=\"1.0\" encoding=\"UTF-8\"?><i><chatid>0</chatid><error>-404</error></i>", "text/xml; charset=utf-8");
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><i><chatserver>chat.bilibili.com</chatserver>");
            xml.AppendFormat("<chatid>{0}</chatid><mission>0</mission><maxlimit>1000</maxlimit><source>k-v</source>\n", cid);
            int n = 0;
            foreach (object[] c in list ?? new List<object[]>())
                xml.AppendFormat("<d p=\"{0},{1},{2},{3},1560000000,0,abcdef{4},{4}\">{5}</d>\n", Convert.ToDouble(c[0]).ToString(System.Globalization.CultureInfo.InvariantCulture), c[1], c[2], c[3], ++n, System.Security.SecurityElement.Escape(c[4].ToString()));
            xml.Append("</i>");
            return new Answer(xml.ToString(), "text/xml; charset=utf-8");
        }

        static string Pem()
        {
            RSAParameters p = rsa.ExportParameters(false);
            byte[] key = Der(0x30, Der(0x02, Unsigned(p.Modulus)).Concat(Der(0x02, Unsigned(p.Exponent))).ToArray());
            byte[] algorithm = Der(0x30, new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 });
            byte[] spki = Der(0x30, algorithm.Concat(Der(0x03, new byte[] { 0 }.Concat(key).ToArray())).ToArray());
            string b64 = Convert.ToBase64String(spki);
            StringBuilder pem = new StringBuilder("-----BEGIN PUBLIC KEY-----\n");
            for (int i = 0; i < b64.Length; i += 64) pem.Append(b64.Substring(i, Math.Min(64, b64.Length - i))).Append('\n');
            return pem.Append("-----END PUBLIC KEY-----\n").ToString();
        }

        static byte[] Unsigned(byte[] value) { return value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value; }

        static byte[] Der(byte tag, byte[] content)
        {
            List<byte> d = new List<byte> { tag };
            if (content.Length < 0x80) d.Add((byte)content.Length);
            else if (content.Length < 0x100) d.AddRange(new byte[] { 0x81, (byte)content.Length });
            else d.AddRange(new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length });
            d.AddRange(content);
            return d.ToArray();
        }

        static byte[] CaptchaImage(string text)
        {
            using (Bitmap b = new Bitmap(100, 40))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                    try { g.DrawString(text, new Font(FontFamily.GenericSansSerif, 16), Brushes.DarkBlue, 8, 6); } catch { }
                    for (int i = 0; i < 6; i++) g.DrawLine(Pens.Gray, random.Next(100), random.Next(40), random.Next(100), random.Next(40));
                }
                using (MemoryStream ms = new MemoryStream()) { b.Save(ms, ImageFormat.Png); return ms.ToArray(); }
            }
        }

        /// <summary>Sign-in: captcha, public key, password login and QR login. Users and passwords come from the catalogue.</summary>
        static Answer Passport(string path, Dictionary<string, string> q, Dictionary<string, string> form, Dictionary<string, string> cookies)
        {
            switch (path)
            {
                case "/captcha":
                    {
                        // A captcha belongs to the visitor's sid cookie, or to the cookies it already has.
                        string sid = CaptchaKey(cookies), text;
                        Answer a = new Answer("", "image/png");
                        lock (locker)
                        {
                            if (sid == "") { sid = Guid.NewGuid().ToString("N").Substring(0, 12); a.Cookies.Add("DedeUserID=" + sid + "; path=/"); }
                            captchas[sid] = lastCaptcha = text = random.Next(1000, 9999).ToString();
                        }
                        a.Body = CaptchaImage(text);
                        return a;
                    }
                case "/login":
                    {
                        string hash = Guid.NewGuid().ToString("N").Substring(0, 16);
                        lock (locker) hashes.Add(hash);
                        return new Answer(Json(new Dictionary<string, object> { { "hash", hash }, { "key", Pem() } }));
                    }
                case "/login/dologin":
                    {
                        string captcha;
                        lock (locker) captchas.TryGetValue(CaptchaKey(cookies), out captcha);
                        if (captcha == null || captcha != Get(form, "captcha"))
                            return new Answer(Json(new Dictionary<string, object> { { "code", -105 }, { "message", "验证码错误" }, { "ts", Stamp() } }));
                        string plain = "";
                        try { plain = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(Get(form, "pwd")), false)); } catch { }
                        User u = cat.users.FirstOrDefault(x => x.userid == Get(form, "userid"));
                        bool hashOk;
                        lock (locker) hashOk = plain.Length > 16 && hashes.Remove(plain.Substring(0, 16));
                        if (u == null || !hashOk || plain.Substring(16) != u.password)
                            return new Answer(Json(new Dictionary<string, object> { { "code", -629 }, { "message", "用户名或密码错误" }, { "ts", Stamp() } }));
                        return SignIn(u, new Answer(Json(new Dictionary<string, object> { { "code", 0 }, { "ts", Stamp() } })));
                    }
                case "/qrcode/getLoginUrl":
                    {
                        string key = Guid.NewGuid().ToString("N");
                        lock (locker) qrKeys[key] = 0;
                        return Ok(new Dictionary<string, object> { { "url", "http://passport.bilibili.com/qrcode/h5/login?oauthKey=" + key }, { "oauthKey", key } });
                    }
                case "/qrcode/h5/login":
                    {
                        // The phone's scan: the first user of the catalogue, or the one named by userid.
                        User u = cat.users.FirstOrDefault(x => x.userid == Get(q, "userid")) ?? cat.users[0];
                        lock (locker)
                        {
                            if (!qrKeys.ContainsKey(Get(q, "oauthKey"))) return Page("<html><body>二维码已失效</body></html>");
                            qrKeys[Get(q, "oauthKey")] = u.mid;
                        }
                        return Page("<html><body>登录成功</body></html>");
                    }
                case "/qrcode/getLoginInfo":
                    {
                        int mid;
                        lock (locker)
                        {
                            if (!qrKeys.TryGetValue(Get(form, "oauthKey"), out mid)) return new Answer(Json(new Dictionary<string, object> { { "code", -1 }, { "data", "oauthKey不存在" } }));
                            if (mid == 0) return new Answer(Json(new Dictionary<string, object> { { "code", -1 }, { "data", "waiting" } }));
                            qrKeys.Remove(Get(form, "oauthKey"));
                        }
                        return SignIn(UserOf(mid), Ok(new Dictionary<string, object> { { "url", "http://passport.bilibili.com/crossDomain" } }));
                    }
            }
            return new Answer("not found", "text/plain") { Status = 404 };
        }

        static string CaptchaKey(Dictionary<string, string> cookies)
        {
            return cookies.ContainsKey("sid") ? cookies["sid"] : string.Join(";", cookies.Select(c => c.Key + "=" + c.Value));
        }

        static long Stamp() { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }

        static Answer Account(string path, User u)
        {
            if (u == null) return Error(-101, "账号未登录");
            if (path == "/home/userInfo") return Ok(new { scores = u.bcoins, type = u.vip == 1 ? 2 : 0, status = u.vip });
            int[] levels = { 0, 1, 200, 1500, 4500, 10800, 28800 };
            return Ok(new
            {
                mid = u.mid, uname = u.uname, face = Cdn("face" + u.mid + ".png"), scores = u.scores, coins = u.coins, sign = u.sign, jointime = u.jointime,
                level_info = new { current_level = u.level, current_min = levels[u.level], current_exp = u.exp, next_exp = levels[Math.Min(u.level + 1, 6)] },
                vip = new { official_verify_type = -1, official_verify_desc = "" },
                nameplate_current = new { nid = u.level, name = "等级" + u.level, image = Cdn("face" + u.mid + ".png"), image_small = Cdn("face" + u.mid + ".png"), level = "普通勋章", condition = "等级达到" + u.level }
            });
        }

        static Answer Live(string path, User u)
        {
            if (u == null) return new Answer(Json(new Dictionary<string, object> { { "code", -101 }, { "msg", "请先登录" } }));
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            lock (locker)
            {
                switch (path)
                {
                    case "/sign/doSign":
                        if (liveRecords.Contains("sign " + day + ":" + u.mid)) return new Answer(Json(new Dictionary<string, object> { { "code", -500 }, { "msg", "今日已签到" } }));
                        liveRecords.Add("sign " + day + ":" + u.mid);
                        return new Answer(Json(new Dictionary<string, object> { { "code", 0 }, { "msg", "签到成功" }, { "data", new { text = "获得3000银瓜子", hadSignDays = 1 } } }));
                    case "/activity/v1/HeartCenter/heartBeat":
                        liveRecords.Add("heart " + DateTime.Now.ToString("HH:mm:ss") + ":" + u.mid);
                        return Ok(null);
                    case "/freeSilver/getCurrentTask":
                        return Ok(new { minute = 3, silver = 30, time_start = Stamp(), time_end = Stamp() + 180 });
                }
            }
            return new Answer("not found", "text/plain") { Status = 404 };
        }

        static Dictionary<string, object> EpisodeOf(Episode e, int index)
        {
            return new Dictionary<string, object> { { "id", e.ep_id }, { "aid", e.av }, { "cid", e.cidFromPagelist ? 0 : e.cid }, { "title", e.title }, { "episodeID", index } };
        }

        static Dictionary<string, object> MediaInfo(Season s)
        {
            Episode last = s.episodes.Last();
            return new Dictionary<string, object> {
                { "id", s.media_id }, { "season_id", s.season_id }, { "title", s.title }, { "cover", Cdn("season" + s.season_id + ".png") }, { "evaluate", s.evaluate },
                { "new_ep", new Dictionary<string, object> { { "av_id", last.av }, { "id", last.ep_id }, { "index", s.episodes.Count } } } };
        }

        /// <summary>Bangumi pages and APIs: the episode play page, the media page, the anime page, the season API and the page list.</summary>
        static Answer Bangumi(string path, Dictionary<string, string> q)
        {
            string notFound = "<html><head><title>出错啦! - bilibili.com</title></head><body>404</body></html>";
            if (path.StartsWith("/bangumi/play/ep"))
            {
                int ep;
                int.TryParse(path.Substring(16), out ep);
                Season s = cat.seasons.FirstOrDefault(x => x.episodes.Any(e => e.ep_id == ep));
                if (s == null) return Page(notFound);
                return Page(string.Format("<html><body><script>window.__INITIAL_STATE__={{\"mediaInfo\":{{\"id\":{0},\"seasonId\":{0},\"title\":\"{1}\"}},\"epInfo\":{{\"id\":{2}}}}};(function(){{var s;}}());</script></body></html>", s.season_id, s.title, ep));
            }
            if (path.StartsWith("/bangumi/media/md"))
            {
                int md;
                int.TryParse(path.Substring(17), out md);
                Season s = SeasonOfMedia(md);
                if (s == null) return Page(notFound);
                string state = Json(new Dictionary<string, object> { { "mediaInfo", MediaInfo(s) } });
                return Page("<html><body><script>window.__INITIAL_STATE__=" + state + ";(function(){var s;(s=document.currentScript||document.scripts[document.scripts.length-1]).parentNode.removeChild(s);}());</script></body></html>");
            }
            if (path.StartsWith("/anime/i/"))
            {
                int id;
                int.TryParse(path.Substring(9).Trim('/'), out id);
                Season s = SeasonOf(id);
                if (s == null) return Page(notFound);
                return Page(string.Format("<html><body><script>var info = {{\"NewEpisode\":{0},\"views\":{1}}}</script></body></html>", s.media_id, s.episodes.Count * 100));
            }
            if (path == "/pgc/view/web/season")
            {
                Season s = SeasonOf(Int(q, "season_id"));
                if (s == null) return Error(-404, "啥都木有");
                int i = 0;
                return new Answer(Json(new Dictionary<string, object> { { "code", 0 }, { "message", "success" }, { "result", new Dictionary<string, object> {
                    { "season_id", s.season_id }, { "media_id", s.media_id }, { "title", s.title }, { "cover", Cdn("season" + s.season_id + ".png") }, { "evaluate", s.evaluate },
                    { "finish", s.finish }, { "is_started", 1 }, { "weekday", s.weekday }, { "ctime", s.ctime }, { "activity", new { id = 0, title = "" } },
                    { "seasons", new[] { new { season_id = s.season_id, title = s.title } } },
                    { "episodes", s.episodes.Select(e => EpisodeOf(e, ++i)).ToList() } } } }));
            }
            if (path == "/x/player/pagelist")
            {
                Season s = SeasonOf(Int(q, "season_id"));
                return new Answer(Json(new Dictionary<string, object> { { "code", s == null ? -404 : 0 },
                    { "result", s == null ? new List<object>() : s.episodes.Select(e => (object)new { ep_id = e.ep_id, cid = e.cid }).ToList() } }));
            }
            return new Answer(notFound, "text/html; charset=utf-8") { Status = 404 };
        }

        /// <summary>spaceDetail: a user's folders by mid, or a folder's videos by media_id in pages of ps.</summary>
        static Answer Favourites(Dictionary<string, string> q)
        {
            if (q.ContainsKey("media_id"))
            {
                Folder f = cat.users.SelectMany(u => u.folders).FirstOrDefault(x => x.media_id == Int(q, "media_id"));
                if (f == null) return Error(-404, "收藏夹不存在");
                int ps = q.ContainsKey("ps") ? Int(q, "ps") : 20, pn = Math.Max(1, Int(q, "pn"));
                var medias = f.videos.Skip((pn - 1) * ps).Take(ps).Select(VideoOf).Select(v => new
                {
                    id = v.av, link = "http://www.bilibili.com/video/av" + v.av, title = v.title, playCount = v.plays, upper = new { mid = v.mid, name = UserOf(v.mid).uname }
                }).ToList();
                return Ok(new { medias = medias });
            }
            User owner = UserOf(Int(q, "mid"));
            if (owner == null) return Error(-404, "用户不存在");
            return Ok(owner.folders.Select(f => new { code = f.media_id, fid = f.fid, name = f.name, count = f.videos.Count }).ToList());
        }

        /// <summary>arc/search: an uploader's videos, newest first, in pages of 30.</summary>
        static Answer UpVideos(int mid, int pn)
        {
            if (UserOf(mid) == null) return Error(-404, "用户不存在");
            List<Video> all = cat.videos.Where(v => v.mid == mid).OrderByDescending(v => v.created).ToList();
            const int ps = 2; // small pages, so that a few videos span several
            var vlist = all.Skip((Math.Max(1, pn) - 1) * ps).Take(ps).Select(v => new
            {
                id = v.av, title = v.title, created = (long)(DateTime.Parse(v.created) - new DateTime(1970, 1, 1)).TotalSeconds
            }).ToList();
            return Ok(new { pn = pn, ps = ps, count = all.Count, vlist = vlist });
        }
    }
}
