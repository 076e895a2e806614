/*
 * Wraps the Bilibili web and player APIs for the Dal layer, covering video details, anime season
 * and episode lookup, favourite folders, uploader video lists and signed play-URL requests.
 * Callers go from an av number, episode or season ID through the lookup methods to a CID, then
 * call GetDownInfo to turn that CID into ordered download segments. Play URLs are signed by
 * sorting the query parameters, appending a secret and taking the lowercase MD5 hex. GetDownInfo
 * tries several URL builders in turn and records the one that worked per CID in
 * Common.PublicVar.ParseType, so later calls for the same CID start at that step. Most lookups
 * report failure with 0, -1, -2 or null instead of throwing, although GetVideoInfo and some
 * conversions can still throw.
 */
using Common;
using Mode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Collections;
using System.Text.RegularExpressions;

namespace Dal
{
    /// <summary>
    /// Holds only static members, so the shared state is the two static fields below plus the
    /// ParseType dictionary in Common.PublicVar that every caller sees.
    /// </summary>
    public static class Bilibili
    {
        /// <summary>
        /// Substrings whose presence in a response marks it as an error reply rather than usable
        /// data; inErrorKey scans for them in array order.
        /// </summary>
        private static string[] errorKey = { "解码失败", "不存在该视频", "解析失败", "视频去火星失败", "视频不存在", "video not exists", "请求错误，请使用其他工具来解析", "视频不见了" };
        /// <summary>
        /// Av-to-CID lookup that getAnimeCIDForAv consults before making any request; an av found
        /// here skips both network calls.
        /// </summary>
        private static Dictionary<int, int> AnimeAvToCid = new Dictionary<int, int>();
        /// <summary>
        /// Matches each &lt;durl&gt; block and captures order, length and size as digit groups; the
        /// lazy tail stops at the first closing tag, so every segment yields its own match.
        /// </summary>
        private static string RegStr = "<durl>\\s*<order>(\\d+)</order>\\s*<length>(\\d+)</length>\\s*<size>(\\d+)</size>[\\s\\S]*?</durl>";

        /// <summary>
        /// 检查一个html字符串是否是一个不正常的字符串
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private static bool inErrorKey(string html)
        {
            // Returns true on the first marker found, and the comparison is case-sensitive; a null
            // html would throw here instead of returning false.
            foreach (string ek in errorKey)
            {
                if (html.Contains(ek)) return true;
            }
            return false;
        }

        /// <summary>
        /// 获取视频详细信息
        /// </summary>
        /// <param name="Av">AV号</param>
        /// <returns></returns>
        public static BilibiliVideo GetVideoInfo(int Av, int Page = 1)
        {
            // Tracks whether the parsed data came from the signed primary API; it goes to
            // Data.ParseData and also decides whether the catch below may retry.
            bool verify = true;
            BilibiliVideo obj = new BilibiliVideo();
            // The format indexes are out of order: {0} is the av, {2} the page and {1} the current
            // timestamp from ConvertDateTimeInt.
            string param = string.Format("appkey=YOUR_APP_KEY&id={0}&page={2}&type=json{1}&verify=&quality=&part=true", Av, Common.NewC.ConvertDateTimeInt(DateTime.Now), Page);
            // The sign is the lowercase MD5 of the exact param string followed by the secret, so
            // any change to param must happen before this line or the signature will not match.
            string url = string.Format("{2}://api.bilibili.com/x/v2/view?{0}&sign={1}", param, Common.NewC.Get_MD5(param + "YOUR_APP_SECRET", false).ToLower(), Common.PubliConfig.HttpProt);
            // The primary request is sent with an empty cookie, unlike the fallback requests
            // below, which carry the configured cookie.
            string html = Common.NewC.GET_HTTP(url, "", Common.PubliConfig.Debug);
            // In debug mode the request URL and raw response are written to the temp directory,
            // and write failures are swallowed so they never stop the lookup.
            if (Common.PubliConfig.Debug)
            {
                try
                {
                    System.IO.File.WriteAllText(Common.PubliConfig.TempDir + "info.json", url);
                    System.IO.File.WriteAllText(Common.PubliConfig.TempDir + "info.txt", html);
                }
                catch { }
            }
            // An empty body or any errorKey marker switches to the unsigned fallback endpoint, and
            // clearing verify means a later parse failure is rethrown rather than retried.
            if (html == "" || inErrorKey(html))//检查html是否是一个不正常的数据,如果是则使用备用接口再次获取
            {
                verify = false;
                html = Common.NewC.GET_HTTP(String.Format("{0}://api.bilibili.cn/view?appkey=YOUR_APP_KEY&mid=%MID%&access_key=YOUR_ACCESS_KEY&id={1}", Common.PubliConfig.HttpProt, Av), Common.PubliConfig.BilibiliCookie, Common.PubliConfig.Debug);
                if (Common.PubliConfig.Debug)
                {
                    try
                    {
                        System.IO.File.WriteAllText(Common.PubliConfig.TempDir + "info.txt", html);
                    }
                    catch { }
                }
            }
            // A response carrying violation_avid points to a replacement av number; the text
            // between the key and the next comma is parsed, so "violation_avid":12345, yields
            // 12345.
            if (html.Contains("violation_avid"))//如果html中包含了violation_avid字符串则尝试获取新的av号再次下载
            {
                string newStrAv = NewC.GetString(html.ToLower(), "violation_avid\":", ",");
                int newintAv = 0;
                if (!Int32.TryParse(newStrAv, out newintAv))
                {
                    // A value that is not an integer aborts the whole lookup instead of falling
                    // back to the old av.
                    throw new Exception("av号尝试转换出错");
                }
                // Av is overwritten so that the refetch and Data.ParseData both use the
                // replacement number.
                Av = newintAv;
                html = Common.NewC.GET_HTTP(String.Format("{0}://api.bilibili.cn/view?appkey=YOUR_APP_KEY&mid=%MID%&access_key=YOUR_ACCESS_KEY&id={1}", Common.PubliConfig.HttpProt, Av), Common.PubliConfig.BilibiliCookie, false);
            }
            // The first parse failure is retried exactly once through the fallback endpoint, and
            // only when verify is still true, meaning the primary response was in use.
            try//解析视频数据
            {
                obj = Data.ParseData(html, Av, verify);
            }
            catch
            {
                if (verify)//开启了计算md5值的方式再次尝试
                {
                    verify = false;
                    // This repeats the fallback fetch and the violation_avid redirect from above,
                    // because the primary response may have looked fine yet still failed to parse.
                    html = Common.NewC.GET_HTTP(String.Format("{0}://api.bilibili.cn/view?appkey=YOUR_APP_KEY&mid=%MID%&access_key=YOUR_ACCESS_KEY&id={1}", Common.PubliConfig.HttpProt, Av), Common.PubliConfig.BilibiliCookie, false);
                    if (html.Contains("violation_avid"))
                    {
                        string newStrAv = NewC.GetString(html.ToLower(), "violation_avid\":", ",");
                        int newintAv = 0;
                        if (!Int32.TryParse(newStrAv, out newintAv))
                        {
                            throw new Exception("av号尝试转换出错");
                        }
                        Av = newintAv;
                        html = Common.NewC.GET_HTTP(String.Format("{0}://api.bilibili.cn/view?appkey=YOUR_APP_KEY&mid=%MID%&access_key=YOUR_ACCESS_KEY&id={1}", Common.PubliConfig.HttpProt, Av), Common.PubliConfig.BilibiliCookie, false);
                    }
                    obj = Data.ParseData(html, Av, verify);
                }
                else throw;
            }
            return obj;
        }

        /// <summary>
        /// Reads the anime page for the given ID and returns the number between "NewEpisode": and
        /// ,"views" when it is present; otherwise the input ID comes back unchanged, for example 5
        /// yields 5 when the marker is missing. Text between the markers that is not numeric makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static int GetBangumiMediaIDForSSID(int ID)
        {
            string url = String.Format("{1}://www.bilibili.com/anime/i/{0}/", ID, Common.PubliConfig.HttpProt);

            string html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, Common.PubliConfig.Debug);

            string jsonData = NewC.GetString(html, "\"NewEpisode\":", ",\"views\"");
            if (!String.IsNullOrEmpty(jsonData)) return Convert.ToInt32(jsonData);
            else return ID;
        }

        /// <summary>
        /// 根据MEDIAID获得N授 番剧的信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetBangumiMediaInfo(int ID)
        {
            try
            {
                // The ID is passed through GetBangumiMediaIDForSSID first, so a caller may pass
                // either kind of ID and the media page is requested with whatever that method
                // returns.
                ID = GetBangumiMediaIDForSSID(ID);
                string url = String.Format("{1}://www.bilibili.com/bangumi/media/md{0}", ID, Common.PubliConfig.HttpProt);

                string html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, Common.PubliConfig.Debug);

                // The page embeds its state as a script assignment, and the JSON is the text
                // between the assignment and the trailing function wrapper.
                string jsonData = NewC.GetString(html, "<script>window.__INITIAL_STATE__=", ";(function(){");

                // After parsing, the title is copied into mediaInfo under season_title, which
                // GetAnimeDownString reads when the plain title comes back empty; a mediaInfo that
                // already has that key makes Add throw, and the method then returns null.
                Dictionary<string, object> reJson = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(jsonData);

                ((Dictionary<string, object>)reJson["mediaInfo"]).Add("season_title", ((Dictionary<string, object>)reJson["mediaInfo"])["title"]);

                return (Dictionary<string, object>)reJson["mediaInfo"];
            }
            catch
            {
                // Any failure, whether network, missing markers, bad JSON or a missing key,
                // collapses to null, which GetAnimeList and GetAnimeDownString pass on as "no
                // data".
                return null;
            }
        }

        /// <summary>
        /// 获取下载链接信息
        /// </summary>
        /// <param name="CID">Cid</param>
        /// <param name="IsMp4">是否直接输出mp4</param>
        /// <param name="Qu">Qu=-1则不进行锁定类型(IsMp4无效),Qu=16视频锁定为320P,Qu=32则视频锁定为480P,Qu=64视频锁定为640,Qu=74视频锁定为720P</param>
        /// <returns>下载链接信息</returns>
        public static bilibiliDownInfo GetDownInfo(int CID, bool IsMp4 = true, int Qu = -1, string Provinces = "", bool needBigVip = false)
        {
            bilibiliDownInfo info = new bilibiliDownInfo();
            info.CID = CID;
            info.Durls = new List<DownInfoDurl>();
            // Starts from an empty match collection so that Count is 0 and the first enabled step
            // always runs.
            MatchCollection tmpDurl = Regex.Matches("", RegStr);
            string url = "";
            string strData = "";

            // Steps run in the order 0 bigVip, 1 bangumi, 2 movie, 3 normal. A cached type skips
            // the earlier steps; for example, "movie" gives startStep 2, so only the movie URL and
            // then the normal URL are tried. "bigVip" and unknown CIDs fall to the default case
            // and start at 0.
            string parseType = GetParseType(CID);
            //根据上次成功的解析类型决定从哪一步开始尝试
            int startStep;
            switch (parseType)
            {
                case "bangumi":
                    startStep = 1;
                    break;
                case "movie":
                    startStep = 2;
                    break;
                case "normal":
                    startStep = 3;
                    break;
                default:
                    startStep = 0;
                    break;
            }

            if (startStep <= 0)
            {
                url = GetDownUrlForBigVip(CID, Qu, IsMp4);
                // With a province set, the direct request is skipped and the URL goes straight to
                // the help client below.
                if (String.IsNullOrEmpty(Provinces))
                {
                    strData = NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, true);

                    // A bigVip response counts only when the text between its first "<di" and
                    // "</di" contains "hidden"; otherwise its segments are ignored and the later
                    // steps run.
                    if (NewC.GetString(strData, "<di", "</di").Contains("hidden"))
                    {
                        tmpDurl = Regex.Matches(strData, RegStr);
                    }
                }

                // The help client is used only when it is enabled in config and connected, and it
                // receives the same signed URL together with the VIP flag and province.
                if (tmpDurl.Count == 0 && Common.PubliConfig.UseHelpClient && Common.SocketClient.IsConnect)
                {
                    strData = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                    tmpDurl = Regex.Matches(strData, RegStr);
                }
            }

            // Besides trying the bangumi URL, this block records "bigVip" when step 0 already
            // found segments, so the next call for this CID starts at step 0 again.
            if (startStep <= 1)
            {
                if (tmpDurl.Count == 0)
                {
                    url = GetDownUrl_Bangumi(CID, Qu, IsMp4);

                    if (String.IsNullOrEmpty(Provinces))
                    {
                        strData = NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, true);

                        tmpDurl = Regex.Matches(strData, RegStr);
                    }

                    if (tmpDurl.Count == 0 && Common.PubliConfig.UseHelpClient && Common.SocketClient.IsConnect)
                    {
                        strData = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                        tmpDurl = Regex.Matches(strData, RegStr);
                    }
                    if (tmpDurl.Count > 0) SetParseType(CID, "bangumi");
                }
                else
                {
                    if (tmpDurl.Count > 0) SetParseType(CID, "bigVip");
                }
            }

            if (startStep <= 2)
            {
                if (tmpDurl.Count == 0)
                {
                    url = GetDownUrl_Movie(CID, Qu, IsMp4);

                    if (String.IsNullOrEmpty(Provinces))
                    {
                        // The movie request is the only direct play-URL request here that is sent
                        // without the account cookie.
                        strData = NewC.GET_HTTP(url, "", true);

                        tmpDurl = Regex.Matches(strData, RegStr);
                    }

                    if (tmpDurl.Count == 0 && Common.PubliConfig.UseHelpClient && Common.SocketClient.IsConnect)
                    {
                        strData = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                        tmpDurl = Regex.Matches(strData, RegStr);
                    }
                    if (tmpDurl.Count > 0) SetParseType(CID, "movie");
                }
            }

            // The last step always runs when nothing has matched yet, whatever startStep was, and
            // it neither checks Provinces nor uses the help client.
            if (tmpDurl.Count == 0)
            {
                url = GetDownUrl(CID, Qu, IsMp4);

                strData = NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, true);

                tmpDurl = Regex.Matches(strData, RegStr);

                if (tmpDurl.Count > 0) SetParseType(CID, "normal");
            }

            // strData holds the last response fetched, which may come from a failed step, so this
            // flag reflects that response and not necessarily the one the segments came from.
            info._1080P = strData.Contains("s_1080.mp4");

            // Each durl match becomes one DownInfoDurl, and only URLs inside its <backup_url>
            // CDATA blocks are collected.
            foreach (Match n in tmpDurl)
            {
                MatchCollection regBackUp = Regex.Matches(n.ToString(), "\\s*<backup_url>\\s*<url><!\\[CDATA\\[\\s*(.+?)\\s*\\]\\]></url>\\s*</backup_url>");

                string[] tmpRegBackUp = new string[regBackUp.Count];

                string[] oldRegBackUp = new string[0];

                for (int i = 0; i < regBackUp.Count; i++)
                {
                    tmpRegBackUp[i] = regBackUp[i].Groups[1].Value.Trim();
                }

                // ts starts as a copy of all backup URLs, and entries are then removed from that
                // copy so the array being iterated is left unchanged.
                List<string> ts = new List<string>(tmpRegBackUp);
                foreach (string iu in tmpRegBackUp)
                {
                    // URLs containing "//upos-hz" followed later by "ucdn=" and digits are dropped
                    // from the segment's list.
                    MatchCollection deleteSL = Regex.Matches(iu, "\\/\\/upos-hz.{0,}?ucdn=[\\d]+");

                    if (deleteSL.Count != 0)
                    {
                        ts.Remove(iu);
                    }
                    // This is reassigned on every pass, so it ends as the filtered list; a segment
                    // with no backup URLs keeps the empty array it started with.
                    oldRegBackUp = ts.ToArray();
                }

                // The three captured groups come from RegStr, so they are always digit strings;
                // Length and Size are read as 64-bit values.
                info.Durls.Add(new DownInfoDurl() { Order = Convert.ToInt32(n.Groups[1].Value), Length = Convert.ToInt64(n.Groups[2].Value), Size = Convert.ToInt64(n.Groups[3].Value), Urls = oldRegBackUp });
            }
            return info;
        }

        /// <summary>
        /// 设置下载类型
        /// </summary>
        /// <param name="CID">CID</param>
        /// <param name="Type">类型有MOVIE,BIGVIP,BANGUMI,NORMAL</param>
        private static void SetParseType(int CID, string Type)
        {
            // Inserts the CID or overwrites its type; GetDownInfo reads it back on the next call
            // to choose its starting step.
            if (Common.PublicVar.ParseType.ContainsKey(CID))
            {
                Common.PublicVar.ParseType[CID] = Type;
            }
            else
            {
                Common.PublicVar.ParseType.Add(CID, Type);
            }
        }

        /// <summary>
        /// 获取下载链接-这个值有MOVIE,BIGVIP,BANGUMI等 如果没有存在则返回BIGVIP的类型
        /// </summary>
        /// <param name="CID">CID值</param>
        /// <returns></returns>
        private static string GetParseType(int CID)
        {
            // Unknown CIDs report "bigVip", which GetDownInfo maps to step 0, the full chain.
            if (Common.PublicVar.ParseType.ContainsKey(CID))
            {
                return Common.PublicVar.ParseType[CID];
            }
            else return "bigVip";
        }

        /// <summary>
        /// 重载方法-这个用来给动漫使用
        /// </summary>
        /// <param name="Pinfo"></param>
        /// <returns></returns>
        public static bilibiliDownInfo GetDownInfo(BilibiliPInfo Pinfo, bool is1080P = false)
        {
            // Returns a fresh, empty info when no CID gives segments, so callers should check
            // Durls rather than null.
            bilibiliDownInfo info = new bilibiliDownInfo();

            // The regular Cid is tried first when positive, and is1080P is passed through as the
            // needBigVip flag for the help client.
            if (Pinfo.Cid > 0)
                info = GetDownInfo(Pinfo.Cid, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);

            // An empty result falls back to the anime CID, which is looked up by av when unknown
            // and stored on Pinfo, so the caller's object is changed and later calls skip that
            // lookup.
            if (info.Durls == null || info.Durls.Count == 0)
            {
                if (Pinfo.AnimeCID > 0)
                {
                    info = GetDownInfo(Pinfo.AnimeCID, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);
                }
                else
                {
                    Pinfo.AnimeCID = getAnimeCIDForAv(Pinfo.Av);
                    if (Pinfo.AnimeCID > 0)
                    {
                        info = GetDownInfo(Pinfo.AnimeCID, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// 获取个人账户的收藏夹列表
        /// </summary>
        /// <param name="Mid"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetFolderList(int Mid = -1)
        {
            // A negative Mid means the logged-in user, read from Common.PublicVar.UserInfo.
            if (Mid < 0)
            {
                BilibiliUserInfo uinfo = Common.PublicVar.UserInfo;
                Mid = uinfo.Mid;
            }

            // Only the first page of 20 folders is requested.
            string url = string.Format("{0}://api.bilibili.com/medialist/gateway/base/spaceDetail?pn=1&ps=20&direction=1&platform=web&order=1&jsonp=jsonp&mid={1}&guest=true", Common.PubliConfig.HttpProt, Mid);

            string code = string.Empty, html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);

            var obj = JsonToDictionary.JSONToObject<Dictionary<string, object>>(html);

            var t = new Dictionary<string, Dictionary<string, string>>();

            // The "-1" entry carries the Mid for GetFolderVideo, so the dictionary's Count is
            // always the number of folders plus one.
            t.Add("-1", new Dictionary<string, string>() { { "Mid", Mid.ToString() } });

            // On a nonzero API code, only the "-1" entry is returned.
            if (obj["code"].ToString() == "0")
            {
                ArrayList al = obj["data"] as ArrayList;
                // Folders are keyed from the folder count down to 1 in response order; three
                // folders give keys "3", "2" and "1".
                int i = al.Count;
                foreach (Dictionary<string, object> s in al)
                {
                    code = s["code"].ToString();
                    string name = s["name"].ToString();
                    string count = s["count"].ToString();
                    string fid = s["fid"].ToString();
                    Dictionary<string, string> tmp = new Dictionary<string, string>() { { "code", code }, { "count", count }, { "fid", fid }, { "name", name } };
                    t.Add(i.ToString(), tmp);
                    i--;
                }
            }
            return t;
        }

        /// <summary>
        /// 从个人收藏夹列表上获取视频列表
        /// </summary>
        /// <param name="FidArry"></param>
        /// <param name="InputCode"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetFolderVideo(Dictionary<string, Dictionary<string, string>> FidArry, string InputCode, bool filter = false)
        {
            // InputCode must be a folder key from GetFolderList, so it ranges from 1 to Count-1
            // because of the extra "-1" entry; for example, 3 folders give a Count of 4 and valid
            // codes 1 to 3. Text that is not numeric makes Convert.ToInt32 throw.
            if (Convert.ToInt32(InputCode) >= FidArry.Count || Convert.ToInt32(InputCode) < 1)
            {
                return null;
            }

            string Fid = FidArry[InputCode]["code"];
            // The page count is the ceiling of count/30; 65 items give 2 and then 3 after the
            // remainder check, and 0 items give no requests.
            int page = Convert.ToInt32(FidArry[InputCode]["count"]) / 30;

            if (Convert.ToInt32(FidArry[InputCode]["count"]) % 30 > 0)
            {
                page++;
            }

            int k = 1;
            Dictionary<string, Dictionary<string, string>> t = new Dictionary<string, Dictionary<string, string>>();
            // Pages are fetched from the last one down to page 1, and the folder's "code" value is
            // sent as media_id.
            while (page > 0)
            {
                string url = string.Format("{0}://api.bilibili.com/medialist/gateway/base/spaceDetail?media_id={2}&tid=0&is_space=0&keyword=&jsonp=jsonp&ps=30&direction=0&pn={3}&order=0&type=0&order_avg=0", new object[] { Common.PubliConfig.HttpProt, FidArry["-1"]["Mid"], Fid, page });
                string data = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);
                var obj = JsonToDictionary.JSONToObject<Dictionary<string, object>>(data);
                if (obj["code"].ToString() == "0")
                {
                    Dictionary<string, object> dataObj = obj["data"] as Dictionary<string, object>;
                    ArrayList medias = dataObj["medias"] as ArrayList;
                    foreach (Dictionary<string, object> s in medias)
                    {
                        string id = s["id"].ToString();
                        string link = s["link"].ToString();
                        string title = s["title"].ToString();
                        string playCount = s["playCount"].ToString();
                        Dictionary<string, object> upper = s["upper"] as Dictionary<string, object>;

                        Dictionary<string, string> t1 = new Dictionary<string, string>() { { "id", id }, { "link", link }, { "title", title }, { "playCount", playCount }, { "name", upper["name"].ToString() } };
                        // With filter set, only items whose playCount is 0 are kept.
                        if (filter)
                        {
                            if (Convert.ToInt32(playCount) == 0)
                            {
                                t.Add(k.ToString(), t1);
                            }
                        }
                        else t.Add(k.ToString(), t1);

                        // k advances for every item, including filtered ones, so result keys can
                        // have gaps, for example "1" and "4".
                        k++;
                    }
                }

                page--;
            }

            return t;
        }

        /// <summary>
        /// 获取UP的投稿列表
        /// </summary>
        /// <param name="Mid"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetUpVideoList(int Mid = -1)
        {
            // A negative Mid again means the logged-in user.
            if (Mid < 0)
            {
                BilibiliUserInfo uinfo = Common.PublicVar.UserInfo;
                Mid = uinfo.Mid;
            }
            int page = 0, count = 0, ps = 0;

            string url = string.Format("{0}://api.bilibili.com/x/space/arc/search?mid={1}", Common.PubliConfig.HttpProt, Mid);

            string data = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);

            var obj = JsonToDictionary.JSONToObject<Dictionary<string, object>>(data);

            // Page number, total count and page size come from the first response; if the code is
            // nonzero, count stays 0 and an empty dictionary is returned without further requests.
            if (obj["code"].ToString() == "0")
            {
                var dataObj = obj["data"] as Dictionary<string, object>;
                page = Convert.ToInt32(dataObj["pn"]);
                count = Convert.ToInt32(dataObj["count"]);
                ps = Convert.ToInt32(dataObj["ps"]);
            }

            int k = 1;
            Dictionary<string, Dictionary<string, string>> t = new Dictionary<string, Dictionary<string, string>>();
            // count falls by one page size per request while the page number rises from the
            // reported pn; count 45, page size 30 and pn 1 fetch pages 1 and 2.
            while (count > 0)
            {
                // page++ is post-increment, so the first request here fetches the page the initial
                // response reported.
                string newUrl = string.Format("{0}://api.bilibili.com/x/space/arc/search?mid={1}&pn={2}", Common.PubliConfig.HttpProt, Mid, page++);
                string newData = Common.NewC.GET_HTTP(newUrl, Common.PubliConfig.BilibiliCookie, false);
                var newObj = JsonToDictionary.JSONToObject<Dictionary<string, object>>(newData);
                if (newObj["code"].ToString() == "0")
                {
                    Dictionary<string, object> dataObj = newObj["data"] as Dictionary<string, object>;
                    ArrayList list = dataObj["vlist"] as ArrayList;
                    foreach (Dictionary<string, object> s in list)
                    {
                        string id = s["id"].ToString();
                        string title = s["title"].ToString();
                        string pubDate = s["created"].ToString();

                        Dictionary<string, string> t1 = new Dictionary<string, string>() { { "id", id }, { "title", title }, { "created", pubDate } };
                        // Keys run from "1" in fetch order across all pages, with no gaps.
                        t.Add(k.ToString(), t1);

                        k++;
                    }
                }

                count -= ps;
            }

            return t;
        }

        /// <summary>
        /// 根据EPID查询对应动漫的Animeid
        /// </summary>
        /// <param name="EpID"></param>
        /// <returns></returns>
        public static int EpToAnimeID(int EpID, out CheckResult.CheckType typeCode)
        {
            // Starts as Bangumi and switches to Movie once the first pattern fails, and the type
            // stays Movie even if a later pattern is the one that matches.
            typeCode = CheckResult.CheckType.Bangumi;
            int k = 0;
            string url = String.Format("{1}://www.bilibili.com/bangumi/play/ep{0}", EpID, Common.PubliConfig.HttpProt);
            string html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);
            // -1 means the page came back empty, and -2 below means no pattern matched.
            if (html == string.Empty) return -1;
            MatchCollection m = Regex.Matches(html, "<script>window.__INITIAL_STATE__=(.+?)\\s*;\\(function\\(\\)");
            //如果开头验证信息不存在,那么就验证movie的验证标志
            if (m.Count == 0)
            {
                // The patterns are tried from most to least specific, and each one runs only if
                // the previous one found nothing.
                m = Regex.Matches(html, "<script>(.{0,}window.__INITIAL_STATE__.{0,}?)</script>");
                typeCode = CheckResult.CheckType.Movie;
            }
            //如果没有获取到movie的验证标志,则使用备用信息
            if (m.Count == 0) m = Regex.Matches(html, "window.__INITIAL_STATE__=(.+?);");
            //如果备用信息不存在,就使用另一个备用的验证信息
            if (m.Count == 0) m = Regex.Matches(html, "\"mediaInfo\":{\"id\":(.+?),\"seasonId\":");
            //如果还没有获取到,尝试另一个验证信息
            if (m.Count == 0) m = Regex.Matches(html, "\"mediaInfo\":{\"id\":(.+?),\"series\":");
            // For the state patterns, group 1 is the whole JSON blob, so the mediaInfo id is
            // searched inside it; for the last two patterns, group 1 is already the id and is used
            // directly.
            if (m.Count != 0)
            {
                Match id = Regex.Match(m[0].Groups[1].Value, "\"mediaInfo\":{\"id\":(\\d+)"); // 页面状态里取番剧ID
                // Text that is not numeric here makes Convert.ToInt32 throw rather than return -2.
                k = Convert.ToInt32(id.Success ? id.Groups[1].Value : m[0].Groups[1].Value);
            }
            else return -2;
            return k;
        }

        /// <summary>
        /// 根据AnimeID获取一个动漫的番剧列表
        /// </summary>
        /// <param name="AnimeID">动漫ID</param>
        /// <returns>针对动漫的链接信息</returns>
        private static Dictionary<string, object> GetAnimeList(int AnimeID)
        {
            // The season API is called with the current timestamp and no cookie.
            string url = string.Format("{2}://api.bilibili.com/pgc/view/web/season?season_id={0}&ts={1}", AnimeID, Common.NewC.ConvertDateTimeInt(DateTime.Now), Common.PubliConfig.HttpProt);
            string html = Common.NewC.GET_HTTP(url, "", false);
            //获取到的信息可能不完整,需要额外判断
            if (!html.Contains("activity") || html.Trim() == String.Empty)
            {
                return GetBangumiMediaInfo(AnimeID);
            }
            else
            {
                // Both replacements are exact substring edits on the raw JSON text before parsing,
                // so any other spacing or field order passes through untouched.
                html = html.Replace("\"activity\":null,\"episodes", "").Replace("},{\"episode_id", ",{");
                Dictionary<string, object> obj = JsonToDictionary.ToDictionaryForJavaScriptSerializer(html) as Dictionary<string, object>;
                // Returns the "result" object, which has the same shape GetAnimeDownString reads
                // from the scraped mediaInfo.
                return (Dictionary<string, object>)obj["result"];
            }
        }

        /// <summary>
        /// 根据AnimeID获取这个动漫的链接信息
        /// </summary>
        /// <param name="AnimeID"></param>
        /// <returns>如果成功则返回一个Mode.BilibiliAnime对象否则为一个错误</returns>
        public static BilibiliSP GetAnimeDownString(int AnimeID)
        {
            try
            {
                // A null from GetAnimeList means neither the API nor the page yielded data, and
                // the caller gets null.
                Dictionary<string, object> obj = GetAnimeList(AnimeID);
                if (obj == null) return null;//转换检查失败则返回null
                // Optional fields fall back to 0 or null when missing, and Season and Episodes are
                // kept only when the parser produced an ArrayList.
                BilibiliSP bs = new BilibiliSP()
                {
                    SpID = AnimeID,
                    Title = Common.NewC.GetDicValue(obj, "title").ToString(),
                    Cover = Common.NewC.GetDicValue(obj, "cover").ToString(),
                    Description = Common.NewC.GetDicValue(obj, "evaluate").ToString().Replace("<br />", "").Replace("<br>", "").Replace("\r\n", ""),
                    IsFinish = obj.ContainsKey("finish") ? Convert.ToInt32(obj["finish"]) : 0,
                    IsStared = obj.ContainsKey("is_started") ? Convert.ToInt32(obj["is_started"]) : 0,
                    Weekday = Common.NewC.GetDicValue(obj, "weekday").ToString() == "" ? 0 : Convert.ToInt32(Common.NewC.GetDicValue(obj, "weekday")),
                    CreateTime = Common.NewC.GetDicValue(obj, "ctime").ToString(),
                    Season = !obj.ContainsKey("seasons") ? null : ((obj["seasons"] != null && obj["seasons"].GetType() == typeof(ArrayList)) ? obj["seasons"] as ArrayList : null),
                    Episodes = (obj.ContainsKey("episodes") && obj["episodes"] != null && obj["episodes"].GetType() == typeof(ArrayList)) ? obj["episodes"] as ArrayList : null
                };
                // Scraped data has an empty title but carries season_title, which
                // GetBangumiMediaInfo copies from the title.
                if (bs.Title == "") bs.Title = Common.NewC.GetDicValue(obj, "season_title").ToString();
                // The province is derived from the title; GetDownInfo later uses it to decide
                // between direct requests and the help client.
                bs.Provinces = Common.NewC.GetProvinces(bs.Title);
                // Episodes without a CID get theirs filled in from the player page list before the
                // object is returned.
                bs = GetEpisodesCid(bs);
                return bs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 这个作用于动漫cid与avid相匹配
        /// </summary>
        /// <param name="SP"></param>
        /// <returns></returns>
        private static BilibiliSP GetEpisodesCid(BilibiliSP SP)
        {
            // The page list is fetched once per season and reused for every episode in the loop.
            string url = String.Format("{1}://api.bilibili.com/x/player/pagelist?season_id={0}", SP.SpID, Common.PubliConfig.HttpProt);
            string html = Common.NewC.GET_HTTP(url, "", false);
            Dictionary<string, object> dc = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(html);
            for (int i = 0; SP.Episodes != null && i < SP.Episodes.Count; i++)
            {
                Dictionary<string, object> childDc = SP.Episodes[i] as Dictionary<string, object>;
                // These aliases make episode_id and ep_id both present when the response names the
                // id differently, and the lookup below relies on ep_id.
                if (!childDc.ContainsKey("episode_id") && childDc.ContainsKey("id")) childDc.Add("episode_id", childDc["id"]);
                if (!childDc.ContainsKey("ep_id") && childDc.ContainsKey("episode_id")) childDc.Add("ep_id", childDc["episode_id"]);
                // Episodes that already have a positive CID are left unchanged, including their
                // episodeID.
                if (childDc.ContainsKey("cid") && Convert.ToInt64(childDc["cid"]) > 0)
                {
                    continue;
                }
                // episodeID becomes "ep" plus the episode id, a slash and the previous value, so
                // episode_id 123 with episodeID "1" becomes "ep123/1".
                childDc["episodeID"] = String.Format("ep{0}/{1}", childDc["episode_id"], childDc["episodeID"]);
                // A CID of 0 is stored when the page list has no matching ep_id.
                int newCID = GetEpisodesCid_GetCIDForDic(dc, childDc["ep_id"].ToString());
                if (childDc.ContainsKey("cid")) childDc["cid"] = newCID;
                else childDc.Add("cid", newCID);
            }
            return SP;
        }

        /// <summary>
        /// 这个函数用于GetEpisodesCid
        /// </summary>
        /// <param name="Dic"></param>
        /// <param name="episodeID"></param>
        /// <returns></returns>
        private static int GetEpisodesCid_GetCIDForDic(Dictionary<string, object> Dic, string episodeID)
        {
            // This is a linear scan that compares ep_id as strings, and the first match wins.
            foreach (Dictionary<string, object> i in (ArrayList)(Dic["result"]))
            {
                if (i["ep_id"].ToString() == episodeID)
                {
                    return Convert.ToInt32(i["cid"]);
                }
            }
            return 0;
        }

        /// <summary>
        /// 根据MEDIAID获得AV号
        /// </summary>
        /// <param name="MovieID"></param>
        /// <returns></returns>
        public static int GetAvForMovieID(int MovieID)
        {
            try
            {
                // Scrapes the first av_id after "new_ep" up to the next comma; any failure,
                // including a missing marker or text that is not numeric, returns 0.
                string html = Common.NewC.GET_HTTP(String.Format("{1}://www.bilibili.com/bangumi/media/md{0}", MovieID, Common.PubliConfig.HttpProt), "", false);
                return Convert.ToInt32(Common.NewC.GetString(html, "\"new_ep\":{\"av_id\":", ","));
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// 获取下载链接(新版)
        /// <para>Qu=-1则不进行锁定类型(IsMp4无效),Qu=16视频锁定为320P,Qu=32则视频锁定为480P,Qu=64视频锁定为640,Qu=74视频锁定为720P</para>
        /// </summary>
        /// <param name="CID">CID</param>
        /// <param name="Qu">fnver=0奇怪的参数	fnval=0应该是设定MP4还是其他视频格式	quality=2画质（1-4号4K）</param>
        /// <param name="IsMp4">清晰度</param>
        /// <returns></returns>
        private static string GetDownUrl(int CID, int Qu, bool IsMp4 = true)
        {
            // Builds the signed player URL used by the last, "normal" step of GetDownInfo.
            string idKey = "YOUR_APP_KEY";
            string security = "YOUR_APP_SECRET";
            IDictionary<string, string> p = new Dictionary<string, string>();
            p.Add("appkey", idKey);
            p.Add("cid", CID.ToString());
            p.Add("player", "1");
            p.Add("module", "bangumi");
            // ts is fixed at "0" and access_key is empty, and both are still part of the signed
            // string.
            p.Add("ts", "0");
            p.Add("access_key", "");
            if (Qu == -1)
            {
                // With Qu -1, the quality is "2" for MP4; otherwise it is "80" when the user's
                // VipStatus is 1 and 1080P is enabled, and "64" in all other cases. Any other Qu
                // is sent as given.
                p.Add("quality", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
                p.Add("qn", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
            }
            else
            {
                p.Add("quality", Qu.ToString());
                p.Add("qn", Qu.ToString());
            }

            // The sign must be computed over keys in sorted order, which here is access_key,
            // appkey, cid, module, player, qn, quality, ts.
            var param = p.OrderBy(objDic => objDic.Key);
            StringBuilder tmpP = new StringBuilder();
            foreach (var a in param)
            {
                tmpP.Append(a.Key + "=" + a.Value + "&");
            }
            // Substring drops the trailing '&' before the secret is appended, and the same trimmed
            // string goes into the URL so the signature matches it.
            string sign = MD5Byte(Encoding.UTF8.GetBytes(tmpP.ToString().Substring(0, tmpP.Length - 1) + security)).ToLower();
            string url = String.Format("{0}://api.bilibili.com/x/player/playurl?{1}&sign={2}", Common.PubliConfig.HttpProt, tmpP.ToString().Substring(0, tmpP.Length - 1), sign);
            return url;
        }

        /// <summary>
        /// Builds the same signed parameters as GetDownUrl but sends them to the .cn host;
        /// GetDownInfo uses it for step 0.
        /// </summary>
        private static string GetDownUrlForBigVip(int CID, int Qu, bool IsMp4 = true)
        {
            string idKey = "YOUR_APP_KEY";
            string security = "YOUR_APP_SECRET";
            IDictionary<string, string> p = new Dictionary<string, string>();
            p.Add("appkey", idKey);
            p.Add("cid", CID.ToString());
            p.Add("player", "1");
            p.Add("module", "bangumi");
            p.Add("ts", "0");
            p.Add("access_key", "");
            if (Qu == -1)
            {
                p.Add("quality", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
                p.Add("qn", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
            }
            else
            {
                p.Add("quality", Qu.ToString());
                p.Add("qn", Qu.ToString());
            }

            var param = p.OrderBy(objDic => objDic.Key);
            StringBuilder tmpP = new StringBuilder();
            foreach (var a in param)
            {
                tmpP.Append(a.Key + "=" + a.Value + "&");
            }
            string sign = MD5Byte(Encoding.UTF8.GetBytes(tmpP.ToString().Substring(0, tmpP.Length - 1) + security)).ToLower();
            string url = String.Format("{0}://api.bilibili.cn/x/player/playurl?{1}&sign={2}", Common.PubliConfig.HttpProt, tmpP.ToString().Substring(0, tmpP.Length - 1), sign);
            return url;
        }

        /// <summary>
        /// 获取下载链接(新版-番剧用)
        /// </summary>
        /// <param name="CID">CID</param>
        /// <param name="Qu">Qu=-1则不进行锁定类型(IsMp4无效),Qu=16视频锁定为320P,Qu=32则视频锁定为480P,Qu=64视频锁定为640,Qu=74视频锁定为720P</param>
        /// <param name="IsMp4"></param>
        /// <returns></returns>
        private static string GetDownUrl_Bangumi(int CID, int Qu, bool IsMp4 = true)
        {
            // The signing key is kept encrypted and decrypted with NewC.Decrypt only when the
            // signature is computed.
            string idKey = "YOUR_ENCRYPTED_APP_SECRET";
            IDictionary<string, string> p = new Dictionary<string, string>();
            p.Add("appkey", "YOUR_APP_KEY");
            p.Add("module", "bangumi");
            // Unlike the other builders, this one signs a real Unix timestamp and omits the player
            // and access_key parameters.
            p.Add("ts", Common.NewC.ConvertDateTimeInt(DateTime.Now).ToString());
            p.Add("cid", CID.ToString());
            if (Qu == -1)
            {
                p.Add("quality", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
                p.Add("qn", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
            }
            else
            {
                p.Add("quality", Qu.ToString());
                p.Add("qn", Qu.ToString());
            }

            var param = p.OrderBy(objDic => objDic.Key);
            StringBuilder tmpP = new StringBuilder();
            foreach (var a in param)
            {
                tmpP.Append(a.Key + "=" + a.Value + "&");
            }
            string sign = MD5Byte(Encoding.UTF8.GetBytes(tmpP.ToString().Substring(0, tmpP.Length - 1) + Common.NewC.Decrypt(idKey, "YOUR_DECRYPT_KEY"))).ToLower();
            string url = String.Format("{0}://bangumi.bilibili.cn/player/web_api/playurl?", Common.PubliConfig.HttpProt) + tmpP.ToString().Substring(0, tmpP.Length - 1) + "&sign=" + sign;
            return url;
        }

        /// <summary>
        /// 获取下载链接(新版-电影用)
        /// </summary>
        /// <param name="CID">CID</param>
        /// <param name="Qu">Qu=-1则不进行锁定类型(IsMp4无效),Qu=16视频锁定为320P,Qu=32则视频锁定为480P,Qu=64视频锁定为640,Qu=74视频锁定为720P</param>
        /// <param name="IsMp4"></param>
        /// <returns></returns>
        private static string GetDownUrl_Movie(int CID, int Qu, bool IsMp4 = true)
        {
            // Identical to GetDownUrlForBigVip except that module is "movie"; GetDownInfo uses it
            // for step 2.
            string idKey = "YOUR_APP_KEY";
            string security = "YOUR_APP_SECRET";
            IDictionary<string, string> p = new Dictionary<string, string>();
            p.Add("appkey", idKey);
            p.Add("cid", CID.ToString());
            p.Add("player", "1");
            p.Add("module", "movie");
            p.Add("ts", "0");
            p.Add("access_key", "");
            if (Qu == -1)
            {
                p.Add("quality", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
                p.Add("qn", IsMp4 ? "2" : (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PubliConfig._1080P) ? "80" : "64");
            }
            else
            {
                p.Add("quality", Qu.ToString());
                p.Add("qn", Qu.ToString());
            }

            var param = p.OrderBy(objDic => objDic.Key);
            StringBuilder tmpP = new StringBuilder();
            foreach (var a in param)
            {
                tmpP.Append(a.Key + "=" + a.Value + "&");
            }
            string sign = MD5Byte(Encoding.UTF8.GetBytes(tmpP.ToString().Substring(0, tmpP.Length - 1) + security)).ToLower();
            string url = String.Format("{0}://api.bilibili.cn/x/player/playurl?{1}&sign={2}", Common.PubliConfig.HttpProt, tmpP.ToString().Substring(0, tmpP.Length - 1), sign);
            return url;
        }

        /// <summary>
        /// 计算MD5值
        /// </summary>
        /// <param name="by">Byte值</param>
        /// <returns></returns>
        private static string MD5Byte(byte[] by)
        {
            // Produces 32 lowercase hex characters, two per hash byte.
            string s = "";
            MD5 md5 = MD5.Create();
            byte[] oa = md5.ComputeHash(by);
            for (int i = 0; i < oa.Length; i++)
            {
                s += oa[i].ToString("x2");
            }
            return s;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="Username">用户名</param>
        /// <param name="Password">密码</param>
        /// <param name="Code">验证码</param>
        public static string Login(string Username, string Password, string Code)
        {
            string HTML = Dal.bi.Login.LoginBilibili(Username, Password, Code);
            return "";
        }

        /// <summary>
        /// 为一个会员av号获得动漫对应的CID值
        /// </summary>
        /// <param name="Av"></param>
        /// <returns></returns>
        public static int getAnimeCIDForAv(int Av)
        {
            try
            {
                // A lookup hit returns at once without any request.
                if (AnimeAvToCid.ContainsKey(Av)) return AnimeAvToCid[Av];
                string url = String.Format("{0}://api.bilibili.cn/view?appkey=YOUR_APP_KEY&mid=%MID%&access_key=YOUR_ACCESS_KEY&id={1}", Common.PubliConfig.HttpProt, Av);
                string html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);
                // Empty HTML comments are removed first so the epInfo marker can be found as
                // continuous text.
                html = html.Replace("<!-- -->", "");
                // The epInfo id is used as the season_id for the second request, and a missing
                // marker returns 0.
                string findStr = Common.NewC.GetString(html, "\"epInfo\":{\"id\":", ",");
                int StrID = 0;
                if (!String.IsNullOrEmpty(findStr))
                {
                    StrID = Convert.ToInt32(findStr);
                }
                else return 0;
                url = String.Format("{1}://api.bilibili.com/pgc/view/web/season?season_id={0}&ts={2}", StrID, Common.PubliConfig.HttpProt, Common.NewC.ConvertDateTimeInt(DateTime.Now));
                html = Common.NewC.GET_HTTP(url, Common.PubliConfig.BilibiliCookie, false);
                // If the season response is an HTML page, only the embedded state JSON up to the
                // first semicolon is kept.
                if (html.Contains("window.__INITIAL_STATE__=")) html = Common.NewC.GetString(html, "window.__INITIAL_STATE__=", ";");
                Dictionary<string, object> dc = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(html);
                Dictionary<string, object> res = dc["result"] as Dictionary<string, object>;
                ArrayList listeps = res["episodes"] as ArrayList;
                // The episode whose aid equals the av supplies the CID; no match, or any exception
                // along the way, returns 0.
                foreach (Dictionary<string, object> item in listeps)
                {
                    if (item["aid"].ToString() == Av.ToString())
                    {
                        return Convert.ToInt32(item["cid"]);
                    }
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// 获取动漫AnimeID和EpisodeID匹配的CID值,这个函数解决了一些历史记录.
        /// 1.之前有历史记录
        /// 2.没有动漫下面的Cid
        /// 3.锁区了
        /// </summary>
        /// <param name="AnimeID"></param>
        /// <param name="EpisodeID"></param>
        /// <returns></returns>
        public static int getAnimeCIDForAnimeIDAndEpisodeID(int AnimeID, int EpisodeID)
        {
            // Runs one initial attempt plus up to three retries one second apart, so an exception
            // on every pass gives four attempts and then 0.
            int tryCount = 0;
            while (true)
            {
                try
                {
                    string strData = NewC.GET_HTTP(String.Format("{1}://api.bilibili.com/x/player/pagelist?season_id={0}", AnimeID, Common.PubliConfig.HttpProt), Common.PubliConfig.BilibiliCookie, false);
                    Dictionary<string, object> dc = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(strData);
                    foreach (Dictionary<string, object> i in (ArrayList)(dc["result"]))
                    {
                        if (i["ep_id"].ToString() == EpisodeID.ToString())
                        {
                            return Convert.ToInt32(i["cid"]);
                        }
                    }
                    // A successful response with no matching ep_id returns 0 immediately, with no
                    // retry.
                    return 0;
                }
                catch
                {
                    if (tryCount++ < 3)
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    return 0;
                }
            }
        }
    }
}
