using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Drawing;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Net;
using System.Web;
using System.Security.Cryptography;

using System.Text.RegularExpressions;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

using RestSharp;
using Mode;


namespace Common
{
    public static class NewC
    {
        #region 网页访问
        /// <summary>
        /// 使用URL获取网页数据
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="Cookie">Cookie</param>
        /// <returns>Json</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GET_HTTP(string url, string Cookie = "", bool retError = false)
        {
            DateTime start = DateTime.Now;
            try
            {
                return GetHtmlForRestClient(url, Cookie);
            }
            catch (Exception e)
            {
                string mErr = e.ToString();
                if (retError)
                    return "请求出错:" + mErr;
                return string.Empty;
            }
#if (DEBUG)
            finally
            {
                if (PubliConfig.Debug)
                {
                    Debug.WriteLine(string.Format("GET请求:[{0}] 响应时间:{1}秒!", url, (DateTime.Now - start).TotalSeconds));
                }
            }
#endif
        }
        /// <summary>
        /// 使用POST方式提交网页访问,并返回Json
        /// </summary>
        /// <param name="url"></param>
        /// <param name="PostData"></param>
        /// <param name="Cookie"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string POST_HTTP(string url, string PostData, string Cookie = "", bool retError = false)
        {
            try
            {
                return PostHtmlForRestClient(url, PostData, Cookie);
            }
            catch (Exception e)
            {
                string mErr = e.ToString();
                if (retError)
                    return "请求出错:" + mErr;
                return string.Empty;
            }
        }
        /// <summary>
        /// RestSharp GET访问
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Cookie"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetHtmlForRestClient(string Url, string Cookie)
        {
            RestClient client = new RestClient(Url) { UserAgent = PubliConfig.HTTP_UserAgent, ReadWriteTimeout = 15000, Timeout = 15000 };

            var uri = new Uri(Url);

            var request = new RestRequest(Method.GET);
            request.AddHeader("Accept-Language", PubliConfig.Accept_Language);
            request.AddHeader("Referer", string.Format("{0}://{1}", uri.Scheme, uri.Host));

            string[] CookieGroup = Cookie.Split(';');

            foreach (var item in CookieGroup)
            {
                try
                {
                    string[] SplitKV = item.Split(new[] { '=' }, 2);

                    if (SplitKV[0].Contains("path")) continue;
                    request.AddCookie(SplitKV[0].Trim(), SplitKV[1].Trim());
                }
                catch
                {

                }
            }

            IRestResponse response = client.Execute(request);

            return response.Content;
        }
        /// <summary>
        /// RestSharp POST访问
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="PostData"></param>
        /// <param name="Cookie"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string PostHtmlForRestClient(string Url, string PostData, string Cookie)
        {
            RestClient client = new RestClient(Url);

            var request = new RestRequest(Method.POST);

            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept-Language", PubliConfig.Accept_Language);

            string[] CookieGroup = Cookie.Split(';');
            foreach (var item in CookieGroup)
            {

                try
                {
                    string[] SplitKV = item.Split(new[] { '=' }, 2);
                    request.AddCookie(SplitKV[0].Trim(), SplitKV[1].Trim());
                }
                catch
                {

                }
            }
            request.AddParameter("application/x-www-form-urlencoded", PostData, ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);

            return response.Content;
        }
        #endregion
        #region 字符截取
        /// <summary>
        /// 截取字符
        /// </summary>
        /// <param name="shuju">数据</param>
        /// <param name="tou">头部</param>
        /// <param name="wei">尾部</param>
        /// <param name="pd">是否包含</param>
        /// <param name="weiyi">尾部偏移量</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string shuju, string tou, string wei, bool pd = false, int weiyi = 0)
        {
            try
            {
                if (tou == string.Empty) tou = "qqW9w6LDiHo=";
                if (wei == string.Empty) wei = "D8OBRFU=";

                shuju = "qqW9w6LDiHo=" + shuju + "D8OBRFU=";

                string shuju1 = "";
                if (pd)
                {
                    string shuju2 = shuju.Substring(shuju.IndexOf(tou), shuju.Length - shuju.IndexOf(tou));
                    shuju1 = shuju2.Substring(0, shuju2.IndexOf(wei, tou.Length) + weiyi + wei.Length);
                }
                else
                {
                    string shuju2 = shuju.Substring(shuju.IndexOf(tou), shuju.Length - shuju.IndexOf(tou));
                    shuju1 = shuju2.Substring(0, shuju2.IndexOf(wei, tou.Length) + weiyi + wei.Length);
                    if (tou.Length >= wei.Length)
                    {
                        shuju1 = shuju1.Replace(tou, "").Replace(wei, "").Trim();
                    }
                    else
                    {
                        shuju1 = shuju1.Replace(wei, "").Replace(tou, "").Trim();
                    }
                }
                string shuju3 = shuju1.Replace("D8OBRFU=", "")
                    .Replace("qqW9w6LDiHo=", "");
                return shuju3;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 时间转时间戳
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ConvertDateTimeInt(DateTime time)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 时间戳转时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetTime(string timeStamp)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new System.TimeSpan(lTime);
            return startTime.Add(toNow);
        }
        #endregion
        #region 文件操作
        /// <summary>
        /// 获取PE文件版本
        /// </summary>
        /// <param name="FilePath">文件路径</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetVer(string FilePath)
        {

            int ver;
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(FilePath);
                string s1 = string.Format("{0}{1}", info.FileMajorPart, info.FileMinorPart);
                ver = Convert.ToInt32(s1);
            }
            catch
            {
                ver = 99999999;
            }
            return ver;
        }

        /// <summary>
        /// 获取文件hashMD5
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件HashMD5</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMD5HashFromFile(string fileName, bool retError = false)
        {
            try
            {
                byte[] retVal;
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    retVal = md5.ComputeHash(file);
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                if (retError) throw ex;
                return string.Empty;
            }
        }
        #endregion
        #region 进程操作
        /// <summary>
        /// 结束某进程
        /// </summary>
        /// <param name="Name">进程名称</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KillProcess(string Name)
        {
            foreach (var item in Process.GetProcesses())
            {
                try
                {
                    if (item.ProcessName.ToLower().Contains(Name.ToLower())) item.Kill();
                }
                catch { }
            }
        }
        #endregion

        /// <summary>
        /// 返回MD5 ToUpper
        /// </summary>
        /// <param name="str">Strint</param>
        /// <param name="code"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get_MD5(string str, bool code = false)
        {
            if (code)
            {
                return StrToMD5(str).ToUpper().Substring(8, 16);
            }
            else
            {
                return StrToMD5(str).ToUpper();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string StrToMD5(string str)
        {
            byte[] bytes = Encoding.GetEncoding("utf-8").GetBytes(str);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(bytes);
            String hex = "";
            for (int i = 0; i < hash.Length; i++)
            {
                hex += hash[i].ToString("x2");
            }
            return hex;
        }
        /// <summary>
        /// 写入Log
        /// </summary>
        /// <param name="Av">AV号</param>
        /// <param name="P">P数</param>
        /// <param name="Type">下载类型</param>
        /// <param name="Data">信息</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLog(int Av, double P, int Type, string Data)
        {
            for (int tries = 0; tries < 3; tries++)
            {
                if (PublicVar.IsExit) return;
                try
                {
                    string LogDir = Application.StartupPath + @"\Logs";
                    if (!Directory.Exists(LogDir)) Directory.CreateDirectory(LogDir);

                    string FilePath = LogDir + string.Format(@"\{0}-{1}-{2}.log", Av, Type, P);
                    File.AppendAllText(FilePath, '\n' + string.Format("[{0}] : {1}", DateTime.Now.ToString("yy-MM-dd HH:mm:ss"), Data));
                    break;
                }
                catch { }
                System.Threading.Thread.Sleep(1000);
            }
        }
        #region 下载

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="Url">地址</param>
        /// <param name="FilePath">路径</param>
        /// <param name="maxError"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownFile(string Url, string FilePath, int maxError = 0, int errorSleepTime = 0)
        {
            int nowError = 0;
            CheckDownloadDir(FilePath);
            while (!(nowError > maxError))
            {
                try
                {
                    HttpWebRequest WebRequestObject = (HttpWebRequest)HttpWebRequest.Create(Url);
                    WebRequestObject.Method = "GET";
                    WebRequestObject.Headers.Set("X-Http-Accept-Language", PubliConfig.Accept_Language);
                    WebRequestObject.UserAgent = PubliConfig.HTTP_UserAgent;
                    WebRequestObject.Referer = Url;
                    WebRequestObject.CookieContainer = new CookieContainer();
                    WebRequestObject.ReadWriteTimeout = 120000;
                    using (HttpWebResponse WebResponse = (HttpWebResponse)WebRequestObject.GetResponse())
                    using (FileStream Stream = new FileStream(FilePath + ".tmp", FileMode.Create)) // 每次重试都从头写
                    {
                        Stream ResponseStream = WebResponse.GetResponseStream();
                        int size = 10240;
                        byte[] DownBytes = new byte[size];
                        int DownIndex = ResponseStream.Read(DownBytes, 0, size);
                        while (DownIndex > 0)
                        {
                            Stream.Write(DownBytes, 0, DownIndex);
                            DownIndex = ResponseStream.Read(DownBytes, 0, size);
                        }
                        Stream.Close();
                        ResponseStream.Close();
                        WebResponse.Close();

                        WebRequestObject.Abort();
                    }
                    File.Copy(FilePath + ".tmp", FilePath, true);
                    File.Delete(FilePath + ".tmp");
                    return;
                }
                catch
                {
                    nowError++;
                    System.Threading.Thread.Sleep(errorSleepTime);
                }
            }
        }
        #endregion
        #region URL 处理
        /// <summary>
        /// Unicode 编码转中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToGB2312(string str)
        {
            MatchCollection matchs = Regex.Matches(str, @"%[uU]([0-9a-fA-F]{2})([0-9a-fA-F]{2})", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            byte[] bts = new byte[2];
            foreach (Match m in matchs)
            {
                bts[0] = (byte)int.Parse(m.Groups[2].Value, NumberStyles.HexNumber);
                bts[1] = (byte)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber);
                str = str.Replace(m.ToString(), Encoding.Unicode.GetString(bts));
            }
            return str.Replace("%26", "");
        }
        /// <summary>
        /// 获取302地址
        /// </summary>
        /// <param name="Url">URL</param>
        /// <returns>输出</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get302Url(string Url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                request.Referer = Url;
                request.AllowAutoRedirect = false;
                using (WebResponse response = request.GetResponse())
                {
                    WebHeaderCollection headers = response.Headers;
                    string val = headers["Location"];

                    return val ?? string.Empty;
                }
            }
            catch
            {
                return "";
            }
        }
        #endregion
        #region 加密操作
        /// <summary>
        /// 计算MD5哈希
        /// </summary>
        /// <param name="original">原始数据</param>
        /// <returns>哈希值</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] MakeMD5(byte[] original)
        {
            // 32位MD5加密
            System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] keyhash = hashmd5.ComputeHash(original);
            return keyhash;
        }

        /// <summary>
        /// 用 DES 加密
        /// </summary>
        /// <param name="original"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Encrypt(byte[] original, byte[] key)
        {
            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = MakeMD5(key),
                Mode = CipherMode.ECB
            };
            return tdes.CreateEncryptor().TransformFinalBlock(original, 0, original.Length);
        }

        /// <summary>
        /// 用 DES 解密
        /// </summary>
        /// <param name="encrypted"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = MakeMD5(key),
                Mode = CipherMode.ECB
            };
            return tdes.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
        }

        /// <summary>
        /// 用系统默认密钥加密
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Encrypt(byte[] original)
        {
            var key = Encoding.Default.GetBytes("DEFAULT_KEY_PLACEHOLDER");
            return Encrypt(original, key);
        }

        /// <summary>
        /// 用系统默认密钥解密
        /// </summary>
        /// <param name="encrypted"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decrypt(byte[] encrypted)
        {
            var key = Encoding.Default.GetBytes("DEFAULT_KEY_PLACEHOLDER");
            return Decrypt(encrypted, key);
        }


        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="original">原始文字</param>
        /// <returns>加密后Base64格式的文字</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt(string original)
        {
            try { return Encrypt(original, "DEFAULT_KEY_PLACEHOLDER"); }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="original">原始文字</param>
        /// <returns>解密后的文字</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original)
        {
            return Decrypt(original, "DEFAULT_KEY_PLACEHOLDER", Encoding.Default);
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="original">原始文字</param>
        /// <param name="key">密钥</param>
        /// <returns>解密后的文字</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original, string key)
        {
            return Decrypt(original, key, Encoding.Default);
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="original">原始文字</param>
        /// <param name="encoding">字符编码方案</param>
        /// <returns>解密后的文字</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original, Encoding encoding)
        {
            return Decrypt(original, "DEFAULT_KEY_PLACEHOLDER", encoding);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="original">原始文字</param>
        /// <param name="key">密钥</param>
        /// <returns>密文</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt(string original, string key)
        {
            try
            {
                var buff = Encoding.Default.GetBytes(original);//待加密的密码
                var kb = Encoding.Default.GetBytes(key);//密钥
                return Convert.ToBase64String(Encrypt(buff, kb));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="encrypted">密文</param>
        /// <param name="key">密钥</param>
        /// <param name="encoding">字符编码方案</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string encrypted, string key, Encoding encoding)
        {
            try
            {
                var buff = Convert.FromBase64String(encrypted);
                var kb = Encoding.Default.GetBytes(key);//密钥
                return encoding.GetString(Decrypt(buff, kb));
            }
            catch
            {
                return "";
            }
        }
        #endregion
        /// <summary>
        /// 格式一个Size为可读文本
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatSize(double len)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len /= 1024;
            }
            string result = String.Format("{0:0.##} {1}", len, sizes[order]);
            return result;
        }
        /// <summary>
        /// 格式化文件名
        /// </summary>
        /// <param name="Name">名称</param>
        /// <returns>输出</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFileName(string Name)
        {
            string[] Characters = { "<", "\"", "|", @"\", "/", "?", ">", ":", "*", "?", "/", "&", "{", "}", "!" };
            Name = HttpUtility.HtmlDecode(Name);
            foreach (var item in Characters)
            {
                Name = Name.Replace(item, "");
            }
            return Name;
        }
        /// <summary>
        /// 获取文件路径
        /// </summary>
        /// <param name="P">P</param>
        /// <param name="Name">文件名</param>
        /// <param name="Pname">分P名称</param>
        /// <param name="Av">AV号</param>
        /// <param name="Extension">扩展名</param>
        /// <param name="dirPath">自定义目录路径</param>
        /// <returns>文件路径</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFilePath(double P, string Name, string PName, int Av, string Extension, string dirPath = "")
        {
            if (Regex.IsMatch(PName, "{未知分P标题}")) PName = string.Empty;
            if (Name != null && Name.Length > 50)
            {
                //视频名称只保留50字
                Name = Name.Substring(0, 50);
            }
            if (dirPath != null && dirPath.Contains(Name))
            {
                Name = string.Empty;
            }
            Name = FormatFileName(Name);
            if (PName != null && PName.Length > 40)
            {
                //分P名称只保留40字
                PName = PName.Substring(0, 40);
            }
            string FilePath = string.Format("{0}\\{1}\\{2}\\{2}-{3}.{4}", string.IsNullOrEmpty(dirPath) ? PubliConfig.DownloadDir : dirPath, GetFileName(P, Name, PName), Av, P, Extension);

            return FilePath;
        }
        /// <summary>
        /// 获取文件长度
        /// </summary>
        /// <param name="Url">URL</param>
        /// <returns>长度</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetFileLength(string Url)
        {
            try
            {
                HttpWebRequest WebRequestObject = (HttpWebRequest)HttpWebRequest.Create(Url);
                WebRequestObject.Referer = "http://www.bilibili.com/";
                WebRequestObject.Headers.Add("X-Http-Accept-Language", PubliConfig.Accept_Language);
                WebRequestObject.UserAgent = PubliConfig.HTTP_UserAgent;
                HttpWebResponse response = (HttpWebResponse)WebRequestObject.GetResponse();
                long ContentLength = response.ContentLength;
                WebRequestObject.Abort();
                response.Close();
                return ContentLength;
            }
            catch { return 0; }
        }
        
        /// <summary>
        /// 注册桌面通知协议
        /// </summary>
        /// <returns>输出</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RegProtocol()
        {
            try
            {
                Microsoft.Win32.RegistryKey ProtocolKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("Bilibilitoolbox");
                Microsoft.Win32.RegistryKey ShellKey = ProtocolKey.CreateSubKey(@"shell");
                Microsoft.Win32.RegistryKey OpenKey = ShellKey.CreateSubKey(@"open");
                Microsoft.Win32.RegistryKey CommandKey = OpenKey.CreateSubKey(@"command");
                ProtocolKey.SetValue("URL Protocol", "");
                string LocalPath = System.Windows.Forms.Application.ExecutablePath;
                CommandKey.SetValue("", '"' + LocalPath + "\"" + " -runprotocol -url\"%1\"");
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// FFmpeg 是否可用
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FfmpegIsReady()
        {
            var md5 = GetMD5HashFromFile(PubliConfig.FFMPEGFilePath,false).ToUpper();
            if (File.Exists(PubliConfig.FFMPEGFilePath) && md5 != string.Empty &&
                md5 == PubliConfig.FFMPEGFileMD5.ToUpper())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取目录大小
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetDirLength(string dirPath)
        {
            long Bytes = GetFileSize.GetDirectorySpace(dirPath);
            if (Bytes != -1) return Bytes;
            return 0;
        }

        /// <summary>
        /// Format the file size.
        /// </summary>
        /// <param name="fileSize">File size.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String FormatFileSize(Int64 fileSize)
        {
            if (fileSize < 0)
            {
                throw new ArgumentOutOfRangeException("fileSize");
            }
            else if (fileSize >= 1024 * 1024 * 1024)
            {
                return string.Format("{0:########0.00} GB", ((Double)fileSize) / (1024 * 1024 * 1024));
            }
            else if (fileSize >= 1024 * 1024)
            {
                return string.Format("{0:####0.00} MB", ((Double)fileSize) / (1024 * 1024));
            }
            else if (fileSize >= 1024)
            {
                return string.Format("{0:####0.00} KB", ((Double)fileSize) / 1024);
            }
            else
            {
                return string.Format("{0} Bytes", fileSize);
            }
        }

        /// <summary>
        /// 随机数
        /// </summary>
        /// <param name="Start_Int"></param>
        /// <param name="End_Int"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Get_Rand_Int(int Start_Int, int End_Int)
        {
            Random ro = new Random(Guid.NewGuid().GetHashCode());
            return ro.Next(Start_Int, End_Int);
        }

        /// <summary>
        /// 直接转换文件名
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName(BilibiliPInfo Info)
        {
            if (Info.Name.Contains(Info.PName))
            {
                if (Info.Name.StartsWith(Info.P + "、"))
                {
                    return Info.Name;
                }
                return string.Format("{0}、{1}", Info.P, Info.Name);
            }
            return string.Format("{0}-{1}", Info.Name, Info.PName);
        }
        /// <summary>
        /// 直接转换文件名
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Name"></param>
        /// <param name="PName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName(double P, string Name, string PName)
        {
            if (Name.Contains(PName))
            {
                if (Name.StartsWith(P + "、")) return FormatFileName(Name);
                return string.Format("{0}、{1}", P, FormatFileName(Name));
            }
            if (Name == string.Empty)
            {
                return string.Format("{0}", FormatFileName(PName));
            }
            return string.Format("{0}-{1}", FormatFileName(Name), FormatFileName(PName));
        }

        /// <summary>
        /// 获取临时文件目录路径
        /// </summary>
        /// <param name="Pinfo"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTempFilePath(BilibiliPInfo Pinfo)
        {
            return string.Format("{0}{1}-{2}-{3}.s{4}", PubliConfig.TempDir,
                Pinfo.Av, Pinfo.P, Pinfo.Cid, Pinfo.Type.ToString().ToLower());
        }

        /// <summary>
        /// 根据文件名获取省份名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProvinces(string name)
        {
            if (name.Contains("直辖市"))
            {
                return PinYinConverter.Get("直辖市");
            }
            else if (name.Contains("自治区"))
            {
                return PinYinConverter.Get("自治区");
            }
            else if (name.Contains("特别行政区"))
            {
                return PinYinConverter.Get("特别行政区");
            }
            else if (name.Contains("北京市"))
            {
                return PinYinConverter.Get("北京市");
            }
            return "";
        }

        /// <summary>
        /// Image图片格式转ImageBrush
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="Stretch"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageBrush ImageFileToImageBrush(string filePath, System.Windows.Media.Stretch Stretch = System.Windows.Media.Stretch.UniformToFill)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                var BitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                BitmapImage.BeginInit();
                BitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                BitmapImage.StreamSource = fs;
                BitmapImage.EndInit();
                BitmapImage.Freeze();
                return new ImageBrush
                {
                    ImageSource = BitmapImage,
                    Stretch = Stretch
                };
            }
        }
        /// <summary>
        /// 获取字典值
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetDicValue(Dictionary<string, object> dic, string key)
        {
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            return string.Empty;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Windows.Media.ImageSource ChangeBitmapToImageSource(Bitmap bitmap)
        {
            var ImageHBitmap = bitmap.GetHbitmap();
            var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    ImageHBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            return imageSource;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Windows.Media.ImageSource ChangeBitmapToImageSource(string filePath, bool delFile = true)
        {
            var bitmap = System.Drawing.Image.FromFile(filePath) as Bitmap;
            //创建句柄
            var ImageHBitmap = bitmap.GetHbitmap();

            var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            ImageHBitmap,
                            IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            bitmap.Dispose();
            if (delFile)
            {
                //删除临时文件
                try
                {
                    File.Delete(filePath);
                }
                catch
                {

                }
            }
            return imageSource;
        }
        /// <summary>
        /// 是否是WinXP系统
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWinXPSystem()
        {
            return true;
        }
        /// <summary>
        /// 秒转换为时间字符串
        /// </summary>
        /// <param name="second"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatSecondToHHmmss(int second)
        {
            TimeSpan ts = new TimeSpan(0, 0, second);
            string str = "";
            if (ts.Hours > 0)
            {
                str = String.Format("{0}:{1}:{2}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
            }
            if (ts.Hours == 0 && ts.Minutes > 0)
            {
                str = String.Format("{0}:{1}", ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
            }
            if (ts.Hours == 0 && ts.Minutes == 0)
            {
                str = String.Format("{0}", ts.Seconds.ToString("00"));
            }
            return str;
        }
        /// <summary>
        /// 获取网络图片生成Bitmap
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="CutEllipse"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap GetBytesImage(string Url, bool CutEllipse = false)
        {
            RestClient client = new RestClient(Url) { UserAgent = PubliConfig.HTTP_UserAgent, ReadWriteTimeout = 15000, Timeout = 15000 };
            var request = new RestRequest(Method.GET);
            request.AddHeader("Referer", "http://www.bilibili.com/");
            IRestResponse response = client.Execute(request);
            byte[] imageBytes = response.RawBytes;
            if (imageBytes == null) return new Bitmap(1, 1);
            MemoryStream mStream = new MemoryStream(imageBytes);
            Image img = Image.FromStream(mStream);
            if (CutEllipse)
            {
                Size size = new Size(img.Width, img.Height);
                Rectangle rect2 = new Rectangle(0, 0, img.Width, img.Height);
                //根据图像的大小,创建位图类的实例对象
                Bitmap bgMap = new Bitmap(size.Width, size.Height);
                //创建一个绘片的句柄对象,用该句柄对象在位图对象上绘片
                using (Graphics g = Graphics.FromImage(bgMap))
                {
                    using (TextureBrush texture = new TextureBrush(img, WrapMode.Clamp, rect2))
                    {
                        texture.ScaleTransform((float)bgMap.Width / rect2.Width, (float)bgMap.Height / rect2.Height);
                        //设置图像显示质量为高
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        //将背景图以椭圆画片到句柄对象g画布上
                        g.FillEllipse(texture, new Rectangle(Point.Empty, size));
                    }
                }
                return bgMap;
            }
            else
            {
                Bitmap b = new Bitmap(mStream);
                return b;
            }
        }

        /// <summary>
        /// 获取网络图片生成文件
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="CutEllipse"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileImage(string Url, bool CutEllipse = false)
        {
            RestClient client = new RestClient(Url) { UserAgent = PubliConfig.HTTP_UserAgent, ReadWriteTimeout = 15000, Timeout = 15000 };
            string TempPath = PubliConfig.TempDir + PubliConfig.Random;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            byte[] imageBytes = response.RawBytes;
            if (imageBytes == null) return null;
            MemoryStream mStream = new MemoryStream(imageBytes);
            Image img = Image.FromStream(mStream);
            if (CutEllipse)
            {
                Size size = new Size(img.Width, img.Height);
                Rectangle rect2 = new Rectangle(0, 0, img.Width, img.Height);
                //根据图像的大小,创建位图类的实例对象
                Bitmap bgMap = new Bitmap(size.Width, size.Height);
                //创建一个绘片的句柄对象,用该句柄对象在位图对象上绘片
                using (Graphics g = Graphics.FromImage(bgMap))
                {
                    using (TextureBrush texture = new TextureBrush(img, WrapMode.Clamp, rect2))
                    {
                        texture.ScaleTransform((float)bgMap.Width / rect2.Width, (float)bgMap.Height / rect2.Height);
                        //设置图像显示质量为高
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        //将背景图以椭圆画片到句柄对象g画布上
                        g.FillEllipse(texture, new Rectangle(Point.Empty, size));
                    }
                }
                bgMap.Save(TempPath);
                return TempPath;
            }
            else
            {
                img.Save(TempPath);
                return TempPath;
            }
        }
        /// <summary>
        /// 获取硬盘总可用空间
        /// </summary>
        /// <param name="str_HardDiskName">硬盘名称</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            if (str_HardDiskName.Length > 1) str_HardDiskName = str_HardDiskName.Substring(0, 1);
            long totalSize = Int32.MaxValue;
            str_HardDiskName = str_HardDiskName.ToUpper() + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSize = drive.TotalSize;
                }
            }
            return totalSize;
        }
        /// <summary>
        /// 获取硬盘剩余空间
        /// </summary>
        /// <param name="str_HardDiskName">硬盘名称</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            if (str_HardDiskName.Length > 1) str_HardDiskName = str_HardDiskName.Substring(0, 1);
            long freeSpace = Int32.MaxValue;
            str_HardDiskName = str_HardDiskName.ToUpper() + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    freeSpace = drive.TotalFreeSpace;
                }
            }
            return freeSpace;
        }
        /// <summary>
        /// 检查即将下载的目录，不存在创建之
        /// </summary>
        /// <param name="filePath">路径</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckDownloadDir(string filePath)
        {
            try
            {
                FileInfo info = new FileInfo(filePath);
                if (!info.Directory.Exists) info.Directory.Create();
            }
            catch { }
        }

        /// <summary>
        /// 设置ie内核版本
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void setIEVer()
        {
            try
            {
                string Name = Process.GetCurrentProcess().ProcessName + ".exe";
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey emulationKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (emulationKey != null)
                {
                    try
                    {
                        //设置ie内核
                        emulationKey.SetValue(Name
                            , 9999); //IE9版内核
                        emulationKey.Close();
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.Message);
                    }
                }
            }
            catch { }
        }
    }
}
