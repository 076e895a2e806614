/*
 * Shared test support. Standin configures the library once through its static constructor and
 * fetches recorded requests from the helper host. Restarted replays calls in a new application
 * domain, so static state starts fresh as it would after a restart.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Common;

namespace Tests
{
    /// <summary>
    /// Points the library at the stand-in that tests/run.sh started (http_proxy, HELPER_PORT),
    /// and reads what the stand-in recorded from its host stub.local.
    /// </summary>
    static class Standin
    {
        /// <summary>
        /// Runs once, before any member is first used. It switches the library to plain http and
        /// takes the socket port from HELPER_PORT when that variable is set.
        /// </summary>
        static Standin()
        {
            PubliConfig.HttpProt = "http";
            string helperPort = Environment.GetEnvironmentVariable("HELPER_PORT");
            if (helperPort != null) PubliConfig.SocketPort = int.Parse(helperPort);
        }

        /// <summary>
        /// The body is empty; calling it makes the static constructor run before a test touches the
        /// library.
        /// </summary>
        public static void Use() { }

        public static string Ask(string pathAndQuery)
        {
            Use();
            // Responses are read as UTF-8 so that Chinese text in the records compares correctly.
            return new WebClient() { Encoding = Encoding.UTF8 }.DownloadString("http://stub.local/" + pathAndQuery);
        }

        public static byte[] Media(string file)
        {
            return File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "standin-media", file));
        }

        public static void WaitFor(Func<bool> done, int seconds = 60)
        {
            // Polls every 100 ms until done returns true or the time runs out. It does not fail on
            // a timeout, so callers check afterwards.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) Thread.Sleep(100);
        }
    }

    /// <summary>Runs code in a fresh application domain: the process state after a restart.</summary>
    public class Restarted : MarshalByRefObject
    {
        public static T Run<T>(Func<Restarted, T> call)
        {
            // The new domain reuses this domain's setup, so it loads the same assemblies and
            // configuration.
            AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Restarted derives from MarshalByRefObject, so the call runs inside the new
                // domain and only its string result crosses back.
                return call((Restarted)domain.CreateInstanceAndUnwrap(typeof(Restarted).Assembly.FullName, typeof(Restarted).FullName));
            }
            finally
            {
                // Unloading in finally discards the domain's static fields even when the call
                // throws.
                AppDomain.Unload(domain);
            }
        }

        public string HistoryList() { return string.Join(",", PublicVar.histroyList) + "|" + string.Join(",", PublicVar.histroy.Values); }
        public string DownList() { return JsonToDictionary.ObjectToJSON(DownListInfo.downListInfo); }
        public string Cookie() { return new Dal.bi.User().IsLogin + "|" + PubliConfig.BilibiliCookie; }
        /// <summary>
        /// Standin.Use runs the static setup again inside the new domain, whose static fields start
        /// empty.
        /// </summary>
        public string SignIn() { Standin.Use(); AccountTests.SignIn(); return PubliConfig.BilibiliCookie; }
        public string Messages(string[] keys) { return string.Join("|", System.Array.ConvertAll(keys, Language.GetMsg)); }
    }
}
