/*
 * Holds process-wide mutable state in static fields. Their initializers run before the static
 * constructor, which then replaces the history collections from the saved JSON files and starts
 * the one-second reset loop for DownLength.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Mode;

namespace Common
{
    /// <summary>
    /// 进程内共享的状态
    /// </summary>
    public static class PublicVar
    {
        /// <summary>历史记录: 键为 "类型_Av"</summary>
        public static Dictionary<string, string> histroy = new Dictionary<string, string>();
        /// <summary>历史记录的顺序, 最新的在前</summary>
        public static List<string> histroyList = new List<string>();
        public static Random random = new Random();
        /// <summary>程序是否正在退出</summary>
        public static bool IsExit = false;
        /// <summary>cid 对应上次成功的解析类型</summary>
        public static Dictionary<int, string> ParseType = new Dictionary<int, string>();
        /// <summary>当前账户, 未登录时是一个空的账户信息</summary>
        public static BilibiliUserInfo UserInfo = new BilibiliUserInfo() { UName = "" };
        /// <summary>全局限速计数（每秒清零）</summary>
        public static long DownLength = 0;

        /// <summary>
        /// Runs once, on the first use of any PublicVar member. A missing file, JSON null or a
        /// thrown error leaves the initial empty collections in place, and an error in the first
        /// file also skips the second.
        /// </summary>
        static PublicVar()
        {
            try
            {
                if (File.Exists(PubliConfig.HistoryPath))
                    histroy = JsonToDictionary.JSONToObject<Dictionary<string, string>>(File.ReadAllText(PubliConfig.HistoryPath, Encoding.UTF8)) ?? histroy;
                if (File.Exists(PubliConfig.HistoryListPath))
                    histroyList = JsonToDictionary.JSONToObject<List<string>>(File.ReadAllText(PubliConfig.HistoryListPath, Encoding.UTF8)) ?? histroyList;
            }
            catch { }
            // Zeroes DownLength once a second while IsExit is false. Setting IsExit ends the loop
            // within about a second, and IsBackground keeps the thread from holding the process
            // open.
            new Thread(() =>
            {
                while (!IsExit)
                {
                    Thread.Sleep(1000);
                    DownLength = 0;
                }
            }) { IsBackground = true }.Start();
        }
    }
}
