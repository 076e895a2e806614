/*
 * Requests a signed play URL for a cid and wraps the JSON reply in a ReturnData. It also posts a
 * click report for a CID/Type pair on a background thread. The report is sent only if its key is
 * not already in the shared PubliConfig.analysisClickList.
 */
using Common;
using Mode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dal
{
    public static class Mp3Service
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnData GetMp3Url(int Cid)
        {
            try
            {
                long ts = NewC.ConvertDateTimeInt(DateTime.Now);
                // The sign is the MD5 of the appkey, cid and ts parameters in the same order as
                // the URL query, with PubliConfig.SK appended after ts, so the parameter order
                // must match the query below.
                string h = NewC.Get_MD5(string.Format("appkey={0}&cid={1}&ts={2}{3}", PubliConfig.AppID, Cid, ts, PubliConfig.SK));
                string geturl = string.Format("{0}://interface.bilibili.com/v2/playurl?appkey={1}&cid={2}&ts={3}&sign={4}", PubliConfig.HttpProt, PubliConfig.AppID, Cid, ts, h);
                string result = NewC.GET_HTTP(geturl);

                var d = JsonToDictionary.JSONToObject<Dictionary<string, Object>>(result);
                // The keys are read exactly as "code", "msg" and "Data"; a missing key throws and
                // falls into the catch.
                return new ReturnData()
                {
                    Code = Convert.ToInt32(d["code"]),
                    Msg = d["msg"].ToString(),
                    Data = d["Data"].ToString()
                };
            }
            catch
            {
                // Any failure (HTTP, JSON parse, missing key or conversion) returns Code -1 with
                // empty Msg and Data.
                return new ReturnData()
                {
                    Code = -1,
                    Msg = "",
                    Data = ""
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void analysisClick(int CID, int Type = 0)
        {
            Object obj = new object[] { CID, Type };
            System.Threading.Thread thread = new System.Threading.Thread(_analysisClick);
            thread.Start(obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _analysisClick(object o)
        {
            // The object array packed by analysisClick holds CID at index 0 and Type at index 1.
            int CID = (int)(o as object[])[0];
            int Type = (int)(o as object[])[1];
            string key = string.Format("{0}{1}", CID, Type);
            // Checking and adding under one lock means two threads with the same key cannot both
            // pass, so each key is posted once for the lifetime of the list.
            lock (PubliConfig.analysisClickList)
            {
                if (PubliConfig.analysisClickList.Contains(key))
                    return;
                else
                    PubliConfig.analysisClickList.Add(key);
            }
            // The POST runs outside the lock, so a slow request does not block other reports.
            NewC.POST_HTTP(string.Format("{0}://app.stats-server.example/Analysis/Click", PubliConfig.HttpProt), string.Format("&CID={0}&Type={1}", CID, Type));
        }


    }
}
