/*
 * Drives sign-in to the bilibili passport service, either by password with a captcha or by
 * scanning a QR code, and keeps the resulting session cookie. All methods share three static
 * fields. StrCookie is the Cookie header sent with requests and is rebuilt by SetCookie from
 * response cookies. sid is captured from the first DedeUserID cookie seen, and oauthKey is set by
 * GetQrImage and then polled by GetLoginInfoHeart. For the password path a caller shows the
 * captcha from GetVerCodeImage and then calls LoginBilibili. On success both paths append the
 * Set-Cookie pairs to StrCookie, copy it to PubliConfig.BilibiliCookie and write it encrypted to
 * disk through SaveCookie.
 */
using Common;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Mode;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Aes = Common.Aes;

namespace Dal.bi
{
    public static class Login
    {
        /// <summary>
        /// Cookie header value sent with the requests here. SetCookie overwrites it with only sid
        /// and DedeUserID__ckMd5, and a successful login appends further name=value pairs to it.
        /// </summary>
        static string StrCookie = "";
        /// <summary>
        /// Assigned only while still empty, so the first DedeUserID cookie seen wins and later
        /// values are ignored; nothing in this class clears it.
        /// </summary>
        static string sid = "";
        /// <summary>
        /// QR login key taken from the getLoginUrl reply; GetLoginInfoHeart returns an empty string
        /// while this is empty.
        /// </summary>
        static string oauthKey = "";

        /// <summary>
        /// Requests the captcha URL only for its response cookies, which go into StrCookie; the
        /// body is read and thrown away.
        /// </summary>
        private static void Init()
        {
            HttpWebRequest httpWebRequestGet = (HttpWebRequest)WebRequest.Create(string.Format("{0}://passport.bilibili.com/captcha?" + new Random().NextDouble().ToString(), PubliConfig.HttpProt));
            httpWebRequestGet.Headers.Add("Cookie", StrCookie);
            using (HttpWebResponse httpWebResponseGet = (HttpWebResponse)httpWebRequestGet.GetResponse())
            {
                StreamReader reader = new StreamReader(httpWebResponseGet.GetResponseStream(), Encoding.Default);
                string ret = reader.ReadToEnd();
                SetCookie(httpWebResponseGet.Cookies);
            }
        }

        /// <summary>
        /// Rebuilds StrCookie from scratch instead of merging, so pairs appended earlier by a login
        /// are replaced; an empty collection returns early and leaves StrCookie as it was.
        /// </summary>
        private static void SetCookie(CookieCollection Cookies)
        {
            if (Cookies.Count == 0) return;
            string DedeUserID__ckMd5 = "";
            foreach (System.Net.Cookie item in Cookies)
            {
                if (item.Name == "DedeUserID")
                {
                    if (sid == "") sid = item.Value;
                }
                else
                if (item.Name == "DedeUserID__ckMd5")
                {
                    DedeUserID__ckMd5 = item.Value;
                }
            }
            // A missing DedeUserID__ckMd5 cookie still writes the key with no value, e.g. sid
            // "123" gives "sid=123;DedeUserID__ckMd5=;".
            StrCookie = string.Format("sid={0};DedeUserID__ckMd5={1};", sid, DedeUserID__ckMd5);
        }

        /// <summary>
        /// Fetches the login key endpoint and cuts the key and hash out of the raw reply text with
        /// NewC.GetString between fixed markers rather than parsing JSON; the key keeps whatever
        /// PEM header the server sent, which the caller strips.
        /// </summary>
        private static string GetPublicKey(out string hash) 
        {
            HttpWebRequest httpWebRequestGet = (HttpWebRequest)WebRequest.Create(string.Format("{0}://passport.bilibili.com/login?act=getkey&r=" + new Random().NextDouble().ToString(), PubliConfig.HttpProt));
            httpWebRequestGet.Headers.Add("Cookie", StrCookie);
            using (HttpWebResponse httpWebResponseGet = (HttpWebResponse)httpWebRequestGet.GetResponse())
            {
                StreamReader reader = new StreamReader(httpWebResponseGet.GetResponseStream(), Encoding.Default);
                string ret = reader.ReadToEnd();
                string keyStr = NewC.GetString(ret, "\"key\":\"", "\"}", false, 0);
                hash = NewC.GetString(ret, "\"hash\":\"", "\"", false, 0);
                SetCookie(httpWebResponseGet.Cookies);
                return keyStr;
            }
        }

        /// <summary>
        /// GET on any URL that only refreshes StrCookie from the response cookies; the body is read
        /// and discarded.
        /// </summary>
        private static void GetCookie(string Url) 
        {
            HttpWebRequest httpWebRequestGet = (HttpWebRequest)WebRequest.Create(Url);
            httpWebRequestGet.Headers.Add("Cookie", StrCookie);
            using (HttpWebResponse httpWebResponseGet = (HttpWebResponse)httpWebRequestGet.GetResponse())
            {
                StreamReader reader = new StreamReader(httpWebResponseGet.GetResponseStream(), Encoding.Default);
                string ret = reader.ReadToEnd();
                SetCookie(httpWebResponseGet.Cookies);
            }
        }

        /// <summary>
        /// Calls Init first so the captcha image is fetched in the same cookie session, then
        /// returns a Bitmap copied from the decoded image before the image and response are
        /// disposed.
        /// </summary>
        public static Bitmap GetVerCodeImage()
        {
            Init();
            HttpWebRequest httpWebRequestGet = (HttpWebRequest)WebRequest.Create(string.Format("{0}://passport.bilibili.com/captcha?" + new Random().NextDouble().ToString(), PubliConfig.HttpProt));
            httpWebRequestGet.Referer = @"http://passport.bilibili.com/login";
            httpWebRequestGet.Headers.Add("Accept-Language", PubliConfig.Accept_Language);
            httpWebRequestGet.UserAgent = PubliConfig.HTTP_UserAgent;

            // With no stored cookie an empty CookieContainer is attached so the response's cookies
            // can be collected; otherwise the stored cookie goes out as a raw header.
            if (StrCookie == "")
            {
                httpWebRequestGet.CookieContainer = new CookieContainer();
            }
            else
            {
                httpWebRequestGet.Headers.Add("Cookie", StrCookie);
            }
            using (HttpWebResponse httpWebResponseGet = (HttpWebResponse)httpWebRequestGet.GetResponse())
            {
                System.IO.Stream responseStream = httpWebResponseGet.GetResponseStream();
                using (Image image = Image.FromStream(responseStream))
                {
                    SetCookie(httpWebResponseGet.Cookies);
                    return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// Asks for a QR login URL, stores its oauthKey for GetLoginInfoHeart and renders the URL
        /// as a 171-pixel PNG QR code with level H error correction and a two-module quiet zone;
        /// any code other than "0" returns null and leaves oauthKey unchanged.
        /// </summary>
        public static Bitmap GetQrImage()
        {
                Init();
                string strJson = NewC.GET_HTTP(string.Format("{0}://passport.bilibili.com/qrcode/getLoginUrl", PubliConfig.HttpProt), "", false);

                Dictionary<string, object> Dictrt = JsonToDictionary.JSONToObject<Dictionary<string, object>>(strJson);
                if (Dictrt["code"].ToString() == "0")
                {
                    string url = ((Dictionary<string, object>)Dictrt["data"])["url"].ToString();
                    oauthKey = ((Dictionary<string, object>)Dictrt["data"])["oauthKey"].ToString();
                    ErrorCorrectionLevel errorCorrectionLevel = ErrorCorrectionLevel.H;
                    QrCode qrCode = new QrCode();
                    new QrEncoder(errorCorrectionLevel).TryEncode(url, out qrCode);
                    var stream = new MemoryStream();
                    // The MemoryStream is left open because a Bitmap built from a stream may read
                    // from it later.
                    new GraphicsRenderer(new FixedCodeSize(171, QuietZoneModules.Two), Brushes.Black, Brushes.White).WriteToStream(qrCode.Matrix, ImageFormat.Png, stream);
                    return new Bitmap(stream);
                }
                else
                {
                    return null;
                }
        }

        /// <summary>
        /// Polls the QR login state once by posting oauthKey. Before GetQrImage has stored a key it
        /// returns an empty string. A code of "-1" returns the data field as text; every other code
        /// is handled as a finished login, its cookies are merged and saved and the raw JSON is
        /// returned.
        /// </summary>
        public static string GetLoginInfoHeart()
        {
            if (!string.IsNullOrEmpty(oauthKey))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}://passport.bilibili.com/qrcode/getLoginInfo", PubliConfig.HttpProt));
                request.Method = "POST";
                request.KeepAlive = true;
                request.Referer = @"https://passport.bilibili.com/ajax/miniLogin/minilogin";
                request.Accept = "applplication/json, text/javascript, */*; q=0.01";
                request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                request.UserAgent = PubliConfig.HTTP_UserAgent;

                request.Headers.Add("Accept-Language", PubliConfig.Accept_Language);
                request.Headers.Add("Origin", "http://passport.bilibili.com");
                request.Headers.Add("Cookie", StrCookie);

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(string.Format("oauthKey={0}", oauthKey));
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string Code = reader.ReadToEnd();
                    Dictionary<string, object> Dictrt = JsonToDictionary.JSONToObject<Dictionary<string, object>>(Code);
                    if (Dictrt["code"].ToString() == "-1")
                    {
                        return Dictrt["data"].ToString();
                    }
                    else //登录失败会没有cookie
                    {
                        // Set-Cookie comes as one folded string. Removing "path=/," splits
                        // neighbouring cookies at ';', and each name=value is appended while Path,
                        // HttpOnly and Expires are skipped. E.g. "a=1; path=/,b=2; Path=/" becomes
                        // "a=1; b=2; Path=/" and appends "a=1;b=2;". An item with no '=' throws on
                        // the value index and is ignored by the empty catch.
                        string[] strSplit = response.Headers["Set-Cookie"].ToString().Replace("path=/,", "").Split(';');
                        foreach (string item in strSplit)
                        {
                            try
                            {
                                string[] strKeyVal = item.Split('=');
                                if (strKeyVal[0].Trim() == "Path")
                                {
                                    continue;
                                }
                                else
                                if (strKeyVal[0].Trim() == "HttpOnly")
                                {
                                    continue;
                                }
                                else
                                if (strKeyVal[0].Trim() == "Expires")
                                {
                                    continue;
                                }
                                else
                                StrCookie += string.Format("{0}={1};", strKeyVal[0].Trim(), strKeyVal[1].Trim());
                            }
                            catch
                            {

                            }
                        }
                        // The merged cookie becomes the global session cookie and is persisted so
                        // User can restore it on the next start.
                        PubliConfig.BilibiliCookie = StrCookie;
                        SaveCookie();
                        return Code;
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reports no errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }


        /// <summary>
        /// Password login where Code is the captcha text read from the GetVerCodeImage image.
        /// Returns an error message when the reply has more than two top-level entries. Otherwise
        /// it stores the cookies and returns the raw reply.
        /// </summary>
        public static string LoginBilibili(string UserName, string Password, string Code) 
        {
            // ServicePointManager is process-wide, so this callback applies to every later HTTPS
            // request in the application, not only this one.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

            string hash = string.Empty;
            // The server hash is prepended to the plain password before RSA encryption, e.g. hash
            // "ab" and password "pw" encrypt "abpw", with the PEM header line removed from the key
            // first.
            string key = GetPublicKey(out hash).Replace("-----BEGIN PUBLIC KEY-----\n", "");
            Password = RSAFromPkcs8.encryptData(hash + Password, key, "");
            // User name and encrypted password are URL-encoded so reserved characters survive the
            // form body; the captcha code is inserted as given.
            string strPar = string.Format("userid={0}&pwd={1}&captcha={2}&keep=true&act=login", HttpUtility.UrlEncode(UserName, Encoding.UTF8), HttpUtility.UrlEncode(Password,Encoding.UTF8), Code);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}://passport.bilibili.com/login/dologin", PubliConfig.HttpProt));
            if (PubliConfig.Debug)
            {
                // A path starting with a backslash is rooted at the current drive, and
                // WriteAllText throws if that Log folder does not exist.
                File.WriteAllText("\\Log\\LoginPar.txt", strPar);
            }
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = "POST";
            request.KeepAlive = true;
            request.Referer = "http://passport.bilibili.com/login";
            request.Accept = "applplication/json, text/javascript, */*; q=0.01";
            request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            request.UserAgent = PubliConfig.HTTP_UserAgent;

            request.Headers.Add("Accept-Language", PubliConfig.Accept_Language);
            request.Headers.Add("Origin", "http://passport.bilibili.com");
            request.Headers.Add("Cookie", StrCookie);

            byte[] bytes = Encoding.UTF8.GetBytes(strPar);
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string strRet = reader.ReadToEnd();
                if (PubliConfig.Debug)
                {
                    File.WriteAllText("\\Log\\LoginBack.txt", strRet);
                }
                Dictionary<string, object> Dictrt = JsonToDictionary.JSONToObject<Dictionary<string, object>>(strRet);
                // More than two top-level keys counts as failure. The message is read from
                // data.message first and falls back to the top-level message when that cast or
                // lookup throws.
                if (Dictrt.Count > 2)
                {
                    try
                    {
                        return ((Dictionary<string, object>)Dictrt["data"])["message"].ToString();
                    }
                    catch
                    {
                        return Dictrt["message"].ToString();
                    }
                }
                else
                {
                    //登录失败会没有cookie
                    string[] strSplit = response.Headers["Set-Cookie"].ToString().Replace("path=/,", "").Split(';');
                    // Same Set-Cookie splitting and skipping as in GetLoginInfoHeart, appending
                    // each remaining name=value pair to StrCookie.
                    foreach (string item in strSplit)
                    {
                        try
                        {
                            string[] strKeyVal = item.Split('=');
                            if (strKeyVal[0].Trim() == "Path")
                            {
                                continue;
                            }
                            else
                            if (strKeyVal[0].Trim() == "HttpOnly")
                            {
                                continue;
                            }
                            else
                            if (strKeyVal[0].Trim() == "Expires")
                            {
                                continue;
                            }
                            else
                            StrCookie += string.Format("{0}={1};", strKeyVal[0].Trim().Replace("path=/,", ""), strKeyVal[1].Trim());
                            
                        }
                        catch
                        {

                        }
                    }
                    PubliConfig.BilibiliCookie = StrCookie;
                    SaveCookie();
                    return strRet;
                }
            }
        }

        /// <summary>
        /// Encrypts PubliConfig.BilibiliCookie with Common.Aes and overwrites the cookie file read
        /// by User's constructor; any failure is swallowed, so the login still returns its result.
        /// </summary>
        private static void SaveCookie()
        {
            try
            {
                string encryptedCookie = Aes.Encrypt_AES(PubliConfig.BilibiliCookie);
                File.WriteAllText(PubliConfig.BilibiliCookieFilePath, encryptedCookie);
            }
            catch
            {

            }
        }
    }
}
