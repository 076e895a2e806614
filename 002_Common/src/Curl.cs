/*
 * Downloads URLs by launching a curl executable, with a .NET HttpWebRequest download as a
 * fallback. The simple overload fetches a whole file and waits without a timeout. The ranged
 * overload fetches one inclusive byte range under a rate limit and a timeout taken from
 * PubliConfig, then checks the file length against the range. On a mismatch it tries the
 * HttpWebRequest download, can take a matching file from the same folder, and switches to new
 * random file names between attempts. The final name is reported through an out parameter. Log
 * lines go to NewC.SetLog per task, and QuoteArg quotes each path and URL put on the curl command
 * line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

namespace Common
{
    public static class Curl
    {
        /// <summary>
        /// Read once from PubliConfig when the class is first used; later changes to
        /// PubliConfig.CurlPath do not reach it.
        /// </summary>
        private static string CurlPath;
        /// <summary>
        /// Shared source of the random file names used when a ranged download retries.
        /// </summary>
        private static Random Ran;

        static Curl()
        {
            CurlPath = PubliConfig.CurlPath;
            Ran = new Random();
        }
        /// <summary>
        /// 普通下载(文件大小无上限，无进度显示)
        /// </summary>
        /// <param name="Url">Url</param>
        /// <param name="FilePath">文件路径</param>
        /// <param name="Gzip">压缩</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownFile(string Url, string FilePath, bool Gzip = false)
        {
            // Neither the exit code nor the file is checked here, so the caller must inspect
            // FilePath itself.
            Process process = new Process();
            process.StartInfo.FileName = CurlPath;
            process.StartInfo.Arguments = string.Format("{0} -o {1} --url {2}", Gzip ? "--compressed" : "", QuoteArg(FilePath), QuoteArg(Url));
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// 指定范围下载(文件大小无上限，生成临时文件名，有进度显示)
        /// </summary>
        /// <param name="Url">Url</param>
        /// <param name="FilePath">文件路径</param>
        /// <param name="Range">范围</param>
        ///  <param name="_av">序号1</param>
        /// <param name="_p">序号2</param>
        /// <param name="_type">任务类型</param>
        /// <param name="outTempFileName">临时输出文件名</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DownFile(string Url, string FilePath, long[] Range, int _av, double _p, int _type,out string outTempFileName,string newCurlPath="")
        {
            outTempFileName = FilePath;
            String Referer = "https://www.bilibili.com/";
            if (Url.Contains("akamaized"))
                Referer = "https://www.bilibili.com/bangumi/play/ep229177";
            // The rate limit, in K for curl, divides MaxSpeed * 1024 among threads. For example,
            // MaxSpeed 10, MaxDownThreadNum 3 and NowTask 2 outside speed mode give 10240 / 7,
            // truncated to 1462, so the argument is --limit-rate 1462K.
            int speed = 999999;
            if (PubliConfig.speedMode)
            {
                speed = (int)(PubliConfig.MaxSpeed  * 1024 / (PubliConfig.MaxDownThreadNum + 1));
            }
            else
            {
                speed = (int)(PubliConfig.MaxSpeed * 1024 / (PubliConfig.MaxDownThreadNum * PubliConfig.NowTask + 1));
            }
            int tries = 0;
            // For example, DLength 4 gives 120000 ms, logged as 120 seconds.
            int TimeOut = (int)PubliConfig.DLength * 30 * 1000;//1000毫秒/秒
            SetLog(string.Format("TimeOut->{0}秒", TimeOut / 1000), _av, _p, _type);
            // Allows at most 101 counted attempts. One pass can add to tries twice, once for a
            // timeout and once for a failed size check.
            while (tries <= 100)
            {
                try
                {

                    FileInfo file = new FileInfo(FilePath);
                    // curl -r a-b is inclusive, so a finished chunk holds b-a+1 bytes. For
                    // example, Range {0, 1048575} needs a file of 1048576 bytes. A file already
                    // complete from an earlier run is kept without downloading again.
                    if ( file.Exists && file.Length - 1 == Range[1] - Range[0])//长度相同直接退出
                    {
                        SetLog(string.Format("可用文件->{0}","本地文件"), _av, _p, _type);
                        return true;
                    }
                    Process process = new Process();
                    // A newCurlPath naming an existing file overrides the static curl path for
                    // this call only.
                    process.StartInfo.FileName = File.Exists(newCurlPath)?newCurlPath: CurlPath;
                    // FilePath and Url are quoted by QuoteArg, while the rate, Referer and plain
                    // range numbers are inserted as they are.
                    process.StartInfo.Arguments = string.Format("--limit-rate {0}K --referer \"{1}\" -o {2} -r {3}-{4} --url {5} ", speed ,Referer, QuoteArg(FilePath), Range[0], Range[1], QuoteArg(Url));
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    SetLog(string.Format("Curl->>启动参数->{0}",process.StartInfo.Arguments), _av, _p, _type);
                    // A finished wait changes nothing; only a timeout counts toward tries.
                    if (process.WaitForExit(TimeOut))
                    {
                        
                    }
                    else
                    {
                        SetLog(String.Format("超时->第[{0}]次,重试-->", tries + 1), _av, _p, _type);
                        tries++;
                    }
                    try
                    {
                        // Kill throws if curl has already exited, which is the usual case after a
                        // finished wait; that exception is ignored.
                        process.Kill();
                    }
                    catch { }
                    process.Close();

                    file = new FileInfo(FilePath);
                    if (file.Exists && file.Length - 1 == Range[1] - Range[0])
                    {
                        return true;
                    }
                    else
                    {
                        SetLog("进入备用下载线程", _av, _p, _type);
                        // The fallback writes to the same path, replacing whatever curl left
                        // there, and the length is then checked again.
                        DownForNet(Url, Range, FilePath, TimeOut,_av, _p, _type);
                        file = new FileInfo(FilePath);
                        if (file.Length - 1 == Range[1] - Range[0])
                        {
                            return true;
                        }
                        else
                        {
                            //当启动强制合并时会把缓存文件里的文件朴素码合并到FilePath
                            if (tries >= 3 && PubliConfig.ForcedEnabled)
                            {
                                // Looks in the chunk's folder for a file whose name starts with
                                // _av, _p and _type joined and whose length fits the range. For
                                // example, 123, 1 and 2 give the prefix 12312. The first such file
                                // is copied over FilePath.
                                foreach (FileInfo fid in new FileInfo(FilePath).Directory.GetFiles())
                                {
                                    if (fid.Name.StartsWith( $"{_av}{_p}{_type}") && fid.Length - 1 == Range[1] - Range[0])
                                    {
                                        try
                                        {
                                            file.Delete();
                                            fid.CopyTo(FilePath);
                                            return true;
                                        }
                                        catch
                                        {
                                            // The outer catch below takes this exception, so it
                                            // counts as one more failed attempt with a new file
                                            // name.
                                            throw new Exception("失败->替换文件");
                                        }
                                    }
                                }
                            }
                            // Later attempts write to a new random name in the same folder, such
                            // as dir\0.73105. outTempFileName tells the caller which file holds
                            // the chunk.
                            FilePath = outTempFileName = file.DirectoryName + $"\\{Ran.NextDouble()}";
                            SetLog(String.Format("失败->第{0}次->更换文件名->[{1}]重试", tries + 1, FilePath), _av, _p, _type);
                            tries++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    
                    // Any exception, including a failed replace, also moves to a new random name
                    // and counts as an attempt.
                    FileInfo file = new FileInfo(FilePath);
                    FilePath = outTempFileName = file.DirectoryName + $"\\{Ran.NextDouble()}";
                    SetLog(String.Format("异常->{0}->更换文件名->[{1}]进行->第{2}次重试", ex.ToString(), FilePath, tries + 1), _av, _p, _type);
                    tries++;
                }
            }
            // After the attempts run out, outTempFileName still names the last path tried.
            SetLog(String.Format("失败->[{0}]", FilePath), _av, _p, _type);
            return false;
        }

        /// <summary>
        /// 使用功能强大的dotnet 网卡功能再次下载。
        /// </summary>
        /// <param name="_av">序号1</param>
        /// <param name="_p">序号2</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownForNet(string _downUrl, long[] ran, string tmpFileBlock, int TimeOut, int _av, double _p, int _type)
        {

            try
            {
                // Fetches the same inclusive range with HttpWebRequest, where AddRange sends a
                // Range header of bytes=from-to. The body is copied in 1 KiB reads into
                // tmpFileBlock, which FileMode.Create creates or truncates. Errors are only
                // logged, and the caller judges success by the file length.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(_downUrl);
                request.Method = "GET";
                request.Referer = "https://www.bilibili.com/";
                request.Accept = "*/*";
                // ReadWriteTimeout bounds each read or write on the response stream, not the whole
                // transfer.
                request.ReadWriteTimeout = TimeOut;
                request.Headers.Set("Accept-Language", PubliConfig.Accept_Language);
                request.UserAgent = PubliConfig.HTTP_UserAgent;
                request.CookieContainer = new CookieContainer();
                request.AddRange(ran[0], ran[1]);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        int bufferSize = 1024;//1K
                        byte[] bufferBytes = new byte[bufferSize];
                        int currentByte = responseStream.Read(bufferBytes, 0, bufferSize);
                        using (FileStream stream = new FileStream(tmpFileBlock, FileMode.Create))//写文件和创建文件
                        {
                            while (currentByte > 0)
                            {
                                stream.Write(bufferBytes, 0, currentByte);
                                currentByte = responseStream.Read(bufferBytes, 0, bufferSize);
                            }
                        }
                    }
                    request.Abort();
                }
            }
            catch (Exception ex)
            {
                SetLog(String.Format("进入NET线程异常:{0}->", ex.ToString()),_av, _p, _type); ;
            }
        }

        /// <summary>
        /// Quotes one argument under the Windows command-line parsing rules. Backslashes stay
        /// literal unless a quote follows them; then they are doubled and one more escapes the
        /// quote. Trailing backslashes are doubled because the closing quote follows. For example,
        /// C:\a\ becomes "C:\a\\", a"b becomes "a\"b", and null becomes "".
        /// </summary>
        private static string QuoteArg(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        #region 下载日志显示
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetLog(string Data, int _av, double _p, int _type)
        {
                // Passes the values on to NewC.SetLog, which takes the message as its last
                // argument.
                NewC.SetLog(_av, _p, _type, Data);
        }
        #endregion
    }
}
