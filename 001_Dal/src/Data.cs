/*
 * Builds a BilibiliVideo record for one av number from either a JSON API response or a video
 * page's HTML. The record holds title, description, uploader, timestamps, category and a list of
 * parts with their cid values. ParseData picks the JSON or HTML path by its ApiData flag and
 * extracts fields through getDicValue or string and regex scraping. Both paths end by calling
 * GetCidList, which passes each part's page or URL to GetCidForHtmlCodeOrUrl to resolve a cid.
 * GetUpImage needs VideoInfo.Mid set before it is called, and formatCID separately adjusts a cid
 * using an episode lookup and the parsed part list. Most network and parse failures are swallowed,
 * leaving empty strings, zero or the current time in the affected fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Mode;
using System.Web;

namespace Dal
{
    /// <summary>
    /// Holds no state of its own: everything flows through the BilibiliVideo being filled and
    /// through Common.PubliConfig settings such as BilibiliCookie and the HttpProt scheme.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Returns a BilibiliVideo whose Av is always the argument; ApiData true treats HtmlCode as
        /// JSON, false as page HTML. On recognised login or status failures, Title carries a
        /// message instead of a real title and DownLoadData is an empty list. In the HTML branch
        /// every exception propagates to the caller, including the one raised for the HTTP error
        /// prefix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BilibiliVideo ParseData(string HtmlCode, int Av, bool ApiData = false)
        {
            BilibiliVideo VideoInfo = new BilibiliVideo();
            VideoInfo.Av = Av;
            if (ApiData)
            {
                // Set before the early returns so error results still carry an empty part list
                // rather than null.
                VideoInfo.DownLoadData = new List<BilibiliPInfo>();
                Dictionary<string, object> Temp = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(HtmlCode);
                // Status checks are substring tests on the raw text, and the login case comes
                // first. The message depends only on whether a cookie is configured: an empty
                // cookie means not logged in, a non-empty one means the cookie has stopped
                // working.
                if (HtmlCode.Contains(@"""status"":41"))
                {
                    VideoInfo.Title = Common.PubliConfig.BilibiliCookie == "" ? "账户未登陆" : "账户Cookies失效";
                    return VideoInfo;
                }
                else if (HtmlCode.Contains(@"""status"":34003") || HtmlCode.Contains(@"ERROR_OVERSEA_FORBID"))
                {
                    // A region-restriction status code or marker returns at once with a fixed
                    // message as Title and no parts.
                    VideoInfo.Title = @"提供竟然是海外番剧,本脚本没办法下载";
                    return VideoInfo;
                }
                else if (Temp.Count == 2 && Temp.Keys.Contains("status"))
                {
                    // A reply with exactly two keys, one of them status, is treated as a bare
                    // error; its status value becomes Title so the caller can see it.
                    VideoInfo.Title = Temp["status"].ToString();
                    return VideoInfo;
                }
                // A missing title key yields an empty string through getDicValue, so the decode
                // and clean-up steps below still run.
                VideoInfo.Title = HttpUtility.HtmlDecode(getDicValue(Temp, "title").ToString());
                VideoInfo.Title = Common.NewC.FormatFileName(VideoInfo.Title);
                VideoInfo.Title = Regex.Replace(VideoInfo.Title, @"http://(.*)[a-zA-Z0-9_/\.\-#]+", "");
                try
                {
                    // The second decode is guarded so a failure keeps the already cleaned title.
                    VideoInfo.Title = HttpUtility.HtmlDecode(VideoInfo.Title);
                }
                catch { }
                VideoInfo.Description = HttpUtility.HtmlDecode(getDicValue(Temp, "desc").ToString());
                VideoInfo.Description = Regex.Replace(VideoInfo.Description, @"http://(.*)[a-zA-Z0-9_/\.\-#]+", "");
                VideoInfo.Up = HttpUtility.HtmlDecode(getDicValue(Temp, "author").ToString());
                try
                {
                    // created_at is parsed by Convert.ToDateTime and stored as the integer from
                    // ConvertDateTimeInt. A missing key gives an empty string, which fails to
                    // parse and leaves BilibiliTime at 0.
                    VideoInfo.BilibiliTime = Common.NewC.ConvertDateTimeInt(Convert.ToDateTime(getDicValue(Temp, "created_at").ToString()));
                }
                catch (Exception e)
                {
                    VideoInfo.BilibiliTime = 0;
                }
                // Mid is set before the card request because the URL needs it. If the request or
                // the data/face lookup throws, the avatar comes from the face field of the
                // original JSON and Mid is cleared to an empty string.
                try
                {
                    VideoInfo.Mid = getDicValue(Temp, "mid").ToString();
                    string GetUserOtherInfoJsonCode = Common.NewC.GET_HTTP(string.Format(@"{0}://api.bilibili.com/x/web-interface/card?mid={1}", Common.PubliConfig.HttpProt, VideoInfo.Mid), Common.PubliConfig.BilibiliCookie, false);
                    Dictionary<string, object> GetUserOtherInfo = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(GetUserOtherInfoJsonCode);
                    Dictionary<string, object> pinfo = GetUserOtherInfo["data"] as Dictionary<string, object>;
                    VideoInfo.UpImage = pinfo["face"].ToString();
                }
                catch (Exception e)
                {
                    VideoInfo.UpImage = getDicValue(Temp, "face").ToString();
                    VideoInfo.Mid = "";
                }
                // Both timestamps record the moment of parsing, not anything taken from the
                // response.
                VideoInfo.Addtime = Common.NewC.ConvertDateTimeInt(DateTime.Now);
                VideoInfo.LastUpdateTime = Common.NewC.ConvertDateTimeInt(DateTime.Now);
                VideoInfo.Img = getDicValue(Temp, "pic").ToString();
                // SubSort keeps the raw typename. The switch below maps each listed subcategory
                // name onto a top-level Sort label; several labels are reached from more than one
                // group of cases.
                VideoInfo.SubSort = getDicValue(Temp, "typename").ToString();
                switch (VideoInfo.SubSort)
                {
                    case "动画短片":
                    case "MAD·AMV":
                    case "MMD·3D":
                        VideoInfo.Sort = "动画";
                        break;

                    case "游戏攻略·解说":
                    case "单机联机":
                    case "电子竞技":
                    case "手机游戏":
                    case "网络游戏":
                    case "音游":
                    case "GMV":
                        VideoInfo.Sort = "游戏";
                        break;

                    case "娱乐杂谈":
                    case "粉丝创作":
                    case "鬼畜调教":
                    case "生活剪辑":
                    case "萌宠":
                    case "视频标记":
                        VideoInfo.Sort = "娱乐";
                        break;

                    case "演技·影视·表演":
                    case "娱乐·音综·舞综":
                        VideoInfo.Sort = "影视";
                        break;

                    case "美食":
                    case "时尚·美妆":
                    case "时尚购物":
                    case "穿搭":
                    case "生活秀场":
                        VideoInfo.Sort = "时尚";
                        break;

                    case "MAD·AMV CN":
                    case "MMD·3D CN":
                    case "MAD·AMV投稿":
                    case "MMD·3D投稿":
                        VideoInfo.Sort = "动画";
                        break;

                    case "旅行":
                    case "户外":
                    case "汽车":
                    case "摩托":
                    case "航空":
                    case "船舶":
                        VideoInfo.Sort = "出行";
                        break;

                    case "健身":
                    case "运动文化":
                    case "运动综合":
                    case "户外潮流":
                    case "赛车":
                        VideoInfo.Sort = "运动";
                        break;

                    case "数码":
                    case "手机平板":
                    case "智能机":
                    case "街机":
                    case "模拟器":
                        VideoInfo.Sort = "数码";
                        break;

                    case "搞笑":
                    case "短剧":
                    case "生活趣事":
                        VideoInfo.Sort = "搞笑";
                        break;

                    case "电脑装机":
                    case "摄影摄像":
                    case "影音智能":
                        VideoInfo.Sort = "科技";
                        break;

                    case "实况解说":
                    case "视频攻略":
                        VideoInfo.Sort = "游戏";
                        break;

                    case "音乐":
                    case "音乐综合":
                    case "演奏·乐器":
                    case "翻唱":
                    case "弹唱·ACG翻弹":
                    case "演奏·ACG乐器演奏":
                    case "Vocaloid·UTAU":
                    case "J-Pop":
                    case "K-Pop":
                    case "VOCALOID·UTAU 原创P":
                    case "VOCALOID·UTAU 调教":
                    case "VOCALOID·UTAU 翻唱":
                    case "VOCALOID·UTAU 演奏":
                    case "VOCALOID·UTAU 三次创作":
                        VideoInfo.Sort = "音乐";
                        break;

                    case "舞蹈":
                    case "舞蹈宅潮栗舞蹈":
                    case "宅舞":
                    case "宅舞·私舞":
                    case "其他舞蹈":
                    case "舞蹈教程":
                    case "街舞":
                    case "明星舞蹈":
                    case "国风舞蹈":
                    case "手势·舞蹈":
                        VideoInfo.Sort = "舞蹈";
                        break;

                    case "综合":
                    case "推广姬":
                    case "小剧场":
                        VideoInfo.Sort = "推广姬";
                        break;

                    // Any name not listed, including the empty string from a missing typename key,
                    // falls here.
                    default:
                        VideoInfo.Sort = "影视";
                        break;
                }
                // GetCidList scans the same raw text with its page patterns. Title must be final
                // before this call because every part copies it as Name and derives Provinces from
                // it.
                VideoInfo.DownLoadData = GetCidList(HtmlCode, VideoInfo);
                return VideoInfo;
            }
            else
            {
                try
                {
                    bool NeedLogin = false;
                    // Any configured marker found in the page means a login is required; the first
                    // hit ends the scan.
                    foreach (string NeedLoginKey in Common.PubliConfig.NeedLoginKeys)
                    {
                        if (HtmlCode.Contains(NeedLoginKey))
                        {
                            NeedLogin = true;
                            break;
                        }
                    }

                    if (NeedLogin)
                    {
                        VideoInfo.Title = Common.PubliConfig.BilibiliCookie == "" ? "账户未登陆" : "账户Cookies失效";
                        VideoInfo.DownLoadData = new List<BilibiliPInfo>();
                        return VideoInfo;
                    }

                    // Transport errors arrive as text carrying this prefix rather than as
                    // exceptions; throwing here makes the caller see a failure instead of a record
                    // built from error text.
                    if (HtmlCode.StartsWith("http异常错误:"))
                    {
                        throw new Exception(HtmlCode);
                    }

                    VideoInfo.Title = Common.NewC.GetString(HtmlCode, @"<title data-vue-meta=""true"">", @"_哔哩哔哩 (゜-゜)つロ 干杯~-bilibili</title>", false);
                    if (VideoInfo.Title == "") VideoInfo.Title = Common.NewC.GetString(HtmlCode, @"<title data-vue-meta=""true"">", @"_哔哩哔哩 (゜-゜)つロ 干杯~-bilibili</title>", false);
                    // The anime-specific suffix is tested first because it also ends with the
                    // general site suffix, so cutting at the general one would leave part of it in
                    // the title.
                    if (VideoInfo.Title.Contains(@"_番剧_bilibili_哔哩哔哩"))
                    {
                        VideoInfo.Title = Common.NewC.GetString(VideoInfo.Title, "", @"_番剧_bilibili_哔哩哔哩", false);
                    }
                    else
                    {
                        VideoInfo.Title = Common.NewC.GetString(VideoInfo.Title, "", @"_bilibili_哔哩哔哩", false);
                    }
                    // Search-highlight em tags and the encoded apostrophe are removed before link
                    // stripping and decoding. Here FormatFileName runs last, whereas the API
                    // branch runs it before link stripping.
                    VideoInfo.Title = VideoInfo.Title.Replace("<em class=\"keyword\">", "").Replace("</em>", "").Replace("&#39;", "'").Trim();
                    VideoInfo.Title = Regex.Replace(VideoInfo.Title, @"http://(.*)[a-zA-Z0-9_/\.\-#]+", "");
                    try
                    {
                        VideoInfo.Title = HttpUtility.HtmlDecode(VideoInfo.Title);
                    }
                    catch { }
                    VideoInfo.Title = Common.NewC.FormatFileName(VideoInfo.Title);
                    // Description is tried with three tag shapes, each used only if the previous
                    // result was empty: a self-closing meta tag, one marked data-vue-meta, and a
                    // double-spaced form cut at the encoded apostrophe.
                    VideoInfo.Description = Common.NewC.GetString(HtmlCode, @"<meta name=""description"" content=""", @""" />", false);//普通视频
                    if (VideoInfo.Description == "") VideoInfo.Description = Common.NewC.GetString(HtmlCode, @"<meta name=""description"" content=""", @""" data-vue-meta=""true"">", false);//文章
                    VideoInfo.Description = Regex.Replace(VideoInfo.Description, @"http://(.*)[a-zA-Z0-9_/\.\-#]+", "");
                    // UpSign comes from the author meta tag; it is cleared again if the avatar
                    // step below throws.
                    VideoInfo.UpSign = Common.NewC.GetString(HtmlCode, @"name=""author"" data-vue-meta=""true"" content=""", @"""", false);
                    if (VideoInfo.Description == string.Empty) VideoInfo.Description = Common.NewC.GetString(HtmlCode, @"<meta  name=""description"" content=""", "&#39;", false);//某些视频半残
                    VideoInfo.Key = Common.NewC.GetString(HtmlCode, @"<meta name=""keywords"" content=""", @""" />", false);
                    // Up is the first name value in the embedded JSON. A value containing a
                    // backslash is dropped, and an empty result becomes a placeholder.
                    VideoInfo.Up = Common.NewC.GetString(HtmlCode, @",""name"":""", @"""", false);
                    try
                    {
                        // Mid is the text between the owner mid key and the next comma; for
                        // embedded JSON like "owner":{"mid":123, it gives "123".
                        VideoInfo.Mid = Common.NewC.GetString(HtmlCode, @"""owner"":{""mid"":", ",", false);
                    }
                    catch { }
                    if (VideoInfo.Up.Contains("\\"))//搞笑,up主昵称还加反斜杠==...
                        VideoInfo.Up = "";
                    if (VideoInfo.Up == string.Empty)
                        VideoInfo.Up = "未知";
                    try
                    {
                        // The first span whose text looks like a date and time is converted. With
                        // no match, indexing [0] throws and the current time is stored instead.
                        VideoInfo.BilibiliTime = Common.NewC.ConvertDateTimeInt(Convert.ToDateTime(Regex.Matches(HtmlCode, @">\d.*\d:\d.*:\d.[:manx]<\/span>")[0].ToString()));
                    }
                    catch (Exception e)
                    {
                        VideoInfo.BilibiliTime = Common.NewC.ConvertDateTimeInt(DateTime.Now);
                    }
                    VideoInfo.LastUpdateTime = Common.NewC.ConvertDateTimeInt(DateTime.Now);
                    //看下排序
                    MatchCollection TempReg = Regex.Matches(HtmlCode, @"<li class=""v-crumbs__item""><a href=""//www.bilibili.com/v/(.*)/(.*)"">&nbsp;");
                    // Breadcrumb links are matched, and the second and third supply Sort and
                    // SubSort from their first path group. With only two matches, Sort is set and
                    // SubSort is left as it was; with fewer, neither changes.
                    try
                    {
                        VideoInfo.Sort = TempReg[1].Groups[1].ToString();
                        VideoInfo.SubSort = TempReg[2].Groups[1].ToString();
                    }
                    catch (Exception e)
                    {
                    }
                    try
                    {
                        // The avatar is fetched only when Mid parses as a positive integer. An
                        // empty or non-numeric Mid makes Convert.ToInt32 throw, which clears both
                        // UpImage and UpSign.
                        if (Convert.ToInt32(VideoInfo.Mid) > 0)
                        {
                            //开始GetUpImage
                            GetUpImage(ref VideoInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        VideoInfo.UpImage = VideoInfo.UpSign = "";
                    }
                    // The cover is the protocol-relative background-image path before the size
                    // suffix, so http: is prefixed. Without a match, Img stays unset.
                    TempReg = Regex.Matches(HtmlCode, @"""layout-bd clearfix"" style=""background-image: url\((.*)@560w_1050w_1c_100q\.(jpg|png)\)" + "\\\"?");
                    if (TempReg.Count > 0)
                    {
                        VideoInfo.Img = @"http:" + TempReg[0].Groups[1].Value;
                    }
                    VideoInfo.DownLoadData = GetCidList(HtmlCode, VideoInfo);
                    return VideoInfo;
                }
                catch (Exception e)
                {
                    // Rethrows so the HTML branch reports failures to the caller instead of
                    // returning a half-filled record.
                    throw e;
                }
            }
        }

        /// <summary>
        /// Returns the value for key, or an empty string when the key is absent, so callers can
        /// call ToString without a missing-key exception. A key that is present with a null value
        /// still returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object getDicValue(Dictionary<string, object> Dic, string key)
        {
            if (Dic.ContainsKey(key))
            {
                return Dic[key];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the part list by trying three page layouts in order and returning after the first
        /// that matches: option elements carrying data-cid, links with a title attribute, then
        /// embedded player tags. Each part gets Av, the video Title as Name, Provinces from that
        /// title, and a 1-based P in match order. When nothing matches, one part is still built
        /// from the whole page, so the list is never empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<BilibiliPInfo> GetCidList(string HtmlCode, BilibiliVideo VideoInfo)
        {
            List<BilibiliPInfo> BilibiliPInfoList = new List<BilibiliPInfo>();
            MatchCollection m1 = Regex.Matches(HtmlCode, @"<option value='([a-zA-Z0-9_-]+)'data-cid='(\d+)'>");
            if (m1.Count > 0)
            {
                //分P不主动降序看能得到什么呢.
                int P = 1;
                foreach (Match rm1 in m1)
                {
                    // Cid comes straight from data-cid and PName from the decoded option value; a
                    // number outside int range makes Convert.ToInt32 throw out of this method.
                    BilibiliPInfoList.Add(new BilibiliPInfo { Av = VideoInfo.Av, Cid = Convert.ToInt32(rm1.Groups[2].Value),PName = HttpUtility.HtmlDecode(rm1.Groups[1].Value), Name = VideoInfo.Title, Provinces = Common.NewC.GetProvinces(VideoInfo.Title), P = P++ });
                }
                return BilibiliPInfoList;
            }
            else
            {
                m1 = Regex.Matches(HtmlCode, @"<a target=""_blank"" href=""(.*)""[\s]?.*[\s]?title=""(.*)"">");
                if (m1.Count > 0)
                {
                    //分P不主动降序看能得到什么呢.
                    int P = 1;
                    foreach (Match rm1 in m1)
                    {
                        // Each href is resolved against the site root, so relative links become
                        // absolute, and that page is fetched to find its cid. PName is "P:title";
                        // for example, the second link titled Intro gives "2:Intro".
                        BilibiliPInfoList.Add(new BilibiliPInfo { Av = VideoInfo.Av, Cid = GetCidForHtmlCodeOrUrl(new Uri(new Uri(Common.PubliConfig.HttpProt + "://www.bilibili.com/"), rm1.Groups[1].Value).ToString(), VideoInfo.Av, out _), PName = HttpUtility.HtmlDecode(string.Format("{0}:{1}", P, Common.NewC.ToGB2312(rm1.Groups[2].Value))), Name = VideoInfo.Title, Provinces = Common.NewC.GetProvinces(VideoInfo.Title), P = P++ });
                    }
                    return BilibiliPInfoList;
                }
                else
                {
                    // Because of the parentheses in the pattern, group 5 captures the player URL
                    // and group 6 a single-digit page number.
                    m1 = Regex.Matches(HtmlCode, @"<vsite v-for=""(playlistItem,index) in playlistData"" :data=""{webkitallowfullscreen:'true',mozallowfullscreen:'true',allowfullscreen:true,border:0,frameborder:'no',framespacing:0,scrolling:'no',src:playlistItem}"" hspace=""0"" vspace=""0"" width=""\d+"" height=""\d+"" :key=""index"" aspectratio=""((\d)*:(\d)*)"" style=\""position: relative;height:0;padding-bottom: 56.25%;float: none;"" vdata=""web"">(https?:.*)\?page=(\d)\</vsite>");
                    if (m1.Count == 0)
                    {
                        //2016年末新加一些搞笑页面,不创建就直接爆了...
                        string Title = "";
                        // With no layout matched, the whole page text is searched for a cid, and
                        // any title found is returned through the out parameter.
                        int Cid = GetCidForHtmlCodeOrUrl(HtmlCode, VideoInfo.Av, out Title);
                        BilibiliPInfoList.Add(new BilibiliPInfo { Av = VideoInfo.Av, Cid = Cid, PName = Title, Name = VideoInfo.Title, Provinces = Common.NewC.GetProvinces(VideoInfo.Title), P = 1 });
                    }
                    else
                    {
                        int P = 1;
                        foreach (Match rm1 in m1)
                        {
                            //2016年末新加一些搞笑页面,直接查详情
                            string Title = "";
                            // Each player URL is requested with its page number appended. When no
                            // title comes back, the page digit is used as PName.
                            int Cid = GetCidForHtmlCodeOrUrl(string.Format(@"{0}?page={1}", rm1.Groups[5].Value, rm1.Groups[6].Value), VideoInfo.Av, out Title);
                            BilibiliPInfoList.Add(new BilibiliPInfo { Av = VideoInfo.Av, Cid = Cid, PName = Title == "" ? rm1.Groups[6].Value : Title, Name = VideoInfo.Title, Provinces = Common.NewC.GetProvinces(VideoInfo.Title), P = P++ });
                        }
                    }
                    return BilibiliPInfoList;
                }
            }
        }

        /// <summary>
        /// Returns a cid found in the given text, first downloading the text when it starts with
        /// http. Every exception is swallowed, so 0 means all attempts failed. Title is set only by
        /// the last fallback and otherwise stays empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetCidForHtmlCodeOrUrl(string HtmlCodeOrUrl, int Av, out string Title)
        {
            Title = "";
            int iCid = 0;
            try
            {
                try
                {
                    // The JSON-style key is tried on the raw argument before any download. A
                    // positive value ends the search at once, and a parse failure just moves on to
                    // the other forms.
                    iCid = Convert.ToInt32(Common.NewC.GetString(HtmlCodeOrUrl, @"""cid"":", "", false));
                }
                catch { }
                if (iCid > 0) return iCid;
                if (HtmlCodeOrUrl.StartsWith("http"))
                {
                    HtmlCodeOrUrl = Common.NewC.GET_HTTP(HtmlCodeOrUrl, Common.PubliConfig.BilibiliCookie, false);
                }
                // Lowercasing lets CID and cid match alike. Each later pattern runs only while
                // iCid is still 0, and TryParse leaves 0 on failure; for example, "cid=123&"
                // misses the first pattern and gives 123 from the second.
                int.TryParse(Common.NewC.GetString(HtmlCodeOrUrl.ToLower(), "cid:", "&", false), out iCid);
                if (iCid == 0) int.TryParse(Common.NewC.GetString(HtmlCodeOrUrl.ToLower(), "cid=", "&", false), out iCid);
                if (iCid == 0) int.TryParse(Common.NewC.GetString(HtmlCodeOrUrl.ToLower(), "cid=", @"""", false), out iCid);
                if (iCid == 0)
                {
                    // As a last resort, the stats URL is followed through its redirect, and the
                    // aid after aid= drives two calls. The view request supplies Title from
                    // result.member.author, and the playurl POST supplies the cid from result.cid.
                    // An empty redirect target leaves iCid at 0.
                    string XmlUrl = Common.NewC.Get302Url(string.Format(@"{0}://api.bilibili.com/archive_stat/stat?aid={1}", Common.PubliConfig.HttpProt, Av));
                    if (XmlUrl != "")
                    {
                        string StrAid = Common.NewC.GetString(XmlUrl, @"aid=", "", false);
                        string jsonCode = Common.NewC.GET_HTTP(string.Format("{0}://api.bilibili.com/view?appkey=YOUR_APP_KEY&id={1}&type=json", Common.PubliConfig.HttpProt, StrAid), "", false);
                        Dictionary<string, object> temp = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(jsonCode);
                        Title = ((Dictionary<string, object>)((Dictionary<string, object>)temp["result"])["member"])["author"].ToString();
                        Title = HttpUtility.HtmlDecode(Title);
                        jsonCode = Common.NewC.POST_HTTP(string.Format(@"{0}://interface.bilibili.com/v2/playurl?query", Common.PubliConfig.HttpProt), string.Format("param={0}", StrAid), "", false);
                        temp = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(jsonCode);
                        iCid = Convert.ToInt32(((Dictionary<string, object>)temp["result"])["cid"]);
                    }
                }
            }
            catch
            {
            }
            return iCid;
        }

        /// <summary>
        /// Posts Mid as form data to the card endpoint with a mobile user agent and stores
        /// data.face as UpImage. Any network or JSON failure is swallowed and leaves UpImage
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetUpImage(ref BilibiliVideo VideoInfo)
        {
            try
            {
                System.Net.WebClient WebClientObject = new System.Net.WebClient();
                WebClientObject.Encoding = System.Text.Encoding.UTF8;
                WebClientObject.Headers.Set("Accept-Language", Common.PubliConfig.Accept_Language);
                WebClientObject.Headers.Set("Content-Type", "application/x-www-form-urlencoded");
                WebClientObject.Headers.Set("User-Agent", @"Mozilla/5.0 (Linux; Android 5.1; HG2-CC20c Build/LMY47V; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/40.0.2214.109 Mobile Safari/537.36 mobile_device_android/4.1.8.1");
                // The body mid=<Mid> is form-encoded to match the Content-Type header set above.
                string UpImgUrlStr = WebClientObject.UploadString(string.Format(@"{0}://api.bilibili.com/x/web-interface/card", Common.PubliConfig.HttpProt), "POST",
                        string.Format("mid={0}", VideoInfo.Mid));
                Dictionary<string, object> JsonObject = Common.JsonToDictionary.JSONToObject<Dictionary<string, object>>(UpImgUrlStr);
                VideoInfo.UpImage = ((Dictionary<string, object>)JsonObject["data"])["face"].ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The cid is replaced only when Temp holds both epid and cid. It takes the episode lookup
        /// result; if that is 0, the first parsed part's cid; if still 0, the original argument.
        /// For example, a lookup of 0 with a first part cid of 555 returns 555. Without both keys
        /// the input is returned unchanged, and with them DownLoadData must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int formatCID(int Cid, BilibiliVideo VideoInfo, Dictionary<string, object> Temp)
        {
            // iCid keeps the caller's value because Cid is overwritten by the lookup below.
            int iCid = Cid;
            if (Temp.ContainsKey("epid") && Temp.ContainsKey("cid"))
            {
                Cid = Bilibili.getAnimeCIDForAnimeIDAndEpisodeID(Convert.ToInt32(Temp["epid"]), Convert.ToInt32(Temp["cid"]));
                if (Cid == 0 && VideoInfo.DownLoadData.Count > 0)
                {
                    Cid = VideoInfo.DownLoadData[0].Cid;
                }
                if (Cid == 0) Cid = iCid;
            }
            return Cid;
        }
    }
}
