/*
 * Downloads one part of a video by splitting its byte range across maxThreadNum threads. Each
 * thread fetches its slice in DLength MB chunks with HTTP Range requests, merges the chunks into a
 * per-thread temp file, and the last thread to finish merges those temp files into savePath. Start
 * launches Thread_Timer, which clears the per-task speed counter every second, and Thread_Start.
 * Thread_Start probes the candidate URLs, which sets fileSize, and then checks for an existing
 * file and for free disk space before spawning the threads. Progress is shared through
 * allDownloadSize, updated with Interlocked. Callers poll isPause, isError, isComplete and isExit,
 * and Stop ends the task by closing the open streams and aborting the threads.
 */
using Common;
using Mode;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using static System.Net.WebRequest;

namespace Dal
{
    /// <summary>
    /// 多线程下载
    /// </summary>
    public class MulitThreadDownload
    {
        #region 变量属性

        /// <summary> 下载进度（0-100） </summary>
        public float progress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // fileSize is 0 until a probed URL reports a length, so progress stays 0 until
                // then; for example, 25 MB done of 100 MB gives 25.
                if (allDownloadSize == 0 || fileSize == 0)
                    return 0;
                return (float)allDownloadSize / (float)fileSize * 100;
            }
        }

        /// <summary> 是否保持暂停接受状态 </summary>
        public bool isPause = false;
        /// <summary> 是否下载完毕准备合并文件 </summary>
        public bool isMerge = false;
        /// <summary> 是否失败 </summary>
        public bool isError = false;
        /// <summary> 是否完成 </summary>
        public bool isComplete = false;
        /// <summary> 是否退出线程 </summary>
        public bool isExit = false;
        /// <summary> 已下载大小 </summary>
        public long allDownloadSize = 0;
        /// <summary> 文件大小 </summary>
        public long fileSize = 0;
        /// <summary> 分集</summary>
        public int partIndex = 0;
        /// <summary> 错误信息</summary>
        public string errorMsg = "";

        /// <summary> 要下载的视频对象</summary>
        JJ_DownInfo Dinfo = new JJ_DownInfo();
        /// <summary> 真实的 视频保存路径</summary>
        string savePath = "";
        /// <summary> 日志</summary>
        string logPath = "";

        /// <summary> 分段下载保存到磁盘的临时文件名集合</summary>
        List<string> downloadTempFiles = new List<string>();
        /// <summary> 每个线程的集合</summary>
        List<Thread> threads = new List<Thread>();
        /// <summary> 备用下载地址</summary>
        List<string> bakDownUrls = new List<string>();

        /// <summary>最大线程数</summary>
        int maxThreadNum = PubliConfig.MaxDownThreadNum;
        /// <summary> 下载完成的线程计数器 </summary>
        int completeThreadNum = 0;
        /// <summary> 下载完成的线程计数器的线程锁 </summary>
        object completeThreadNum_lock = new object();
        /// <summary> 单任务限速计数（每秒清零）</summary>
        long DownLength = 0;

        Random Ran = new Random();

        /// <summary>文件流数组</summary>
        List<FileStream> fileStreams = new List<FileStream>();
        #endregion

        #region 初始化

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="_savePath">要保存的路径</param>
        /// <param name="DInfo">下载的视频对象</param>
        /// <param name="_partIndex">指定分集</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MulitThreadDownload(string _savePath, JJ_DownInfo DInfo, int _partIndex = 0)
        {
            partIndex = _partIndex;
            Dinfo = DInfo;
            savePath = _savePath;
            // The log file sits in PubliConfig.LogDir and is named after the target file's name
            // with ".log" appended.
            logPath = PubliConfig.LogDir + "\\" + new FileInfo(_savePath).Name + ".log";
            // This limit is process-wide and lets many parallel HttpWebRequest connections to one
            // host run instead of queueing.
            ServicePointManager.DefaultConnectionLimit = 1024;
        }
        #endregion

        #region 业务方法

        /// <summary> 输出日志 </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetLog(string data)
        {
            try
            {
                // Logging failures are swallowed so a locked or missing log file never interrupts
                // a download.
                File.AppendAllText(logPath, string.Format("{0}--{1}\r\n", DateTime.Now.ToString("HH:mm:ss"), data));
            }
            catch { }
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            SetLog(string.Format("{0}开始下载", savePath));
            // Both threads are background threads, so they do not keep the process alive after it
            // exits.
            new Thread(Thread_Timer) { IsBackground = true }.Start();

            new Thread(Thread_Start) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 下载停止
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            isPause = true; // 下载循环据此结束：RestSharp 把 Abort 当作请求错误收下，Mono 下线程不会因此结束
            try
            {
                try
                {
                    // Closing the streams that DownloadForRestClient writes into stops any
                    // in-progress chunk writes; the lock guards against threads that are adding
                    // streams at the same moment.
                    lock (fileStreams) foreach (FileStream f in fileStreams)
                    {
                        try
                        {
                            f.Close();
                        }
                        catch { }
                    }

                    foreach (Thread t in threads)
                    {
                        try
                        {
                            // Download threads call Stop themselves, so the calling thread is
                            // skipped and leaves through its own return.
                            if (t != Thread.CurrentThread) t.Abort();
                        }
                        catch { }
                    }
                }
                catch { }
            }
            finally
            {
                // Set in finally so Thread_Timer's loop ends even if closing or aborting throws.
                isExit = true;
            }
        }

        /// <summary>
        /// 为了修复请求头
        /// </summary>
        /// <param name="header"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection;
                collection[name] = value;
            }
        }

        /// <summary> 每秒清零限速计数的线程 </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Thread_Timer()
        {
            // Runs until either the application-wide exit flag or this task's isExit is set.
            while (!PublicVar.IsExit && !isExit)
            {
                try
                {
                    Thread.Sleep(1000);
                    // Clearing DownLength each second turns the per-task cap checked in the
                    // response writer into a bytes-per-second budget.
                    DownLength = 0;
                }
                catch { }
            }
        }

        /// <summary>
        /// 开始下载线程主体
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Thread_Start()
        {
            // Resetting fileSize lets FilterURL take the length of the first URL that answers as
            // the file size.
            fileSize = 0;
            List<string> downUrls = GetDownUrls();
            StringBuilder downUrlsStr = new StringBuilder();
            foreach (string durl in downUrls)
            {
                downUrlsStr.Append(durl + Environment.NewLine);
            }

            SetLog(string.Format("可下载地址:{0}！", downUrlsStr.ToString()));
            //判断文件是否已经存在，本地文件是否已经下载
            FileInfo lf = new FileInfo(savePath);
            // A file already on disk with the probed length counts as done; if no URL answered,
            // fileSize stays 0, so an existing empty file also matches.
            if (lf.Exists && lf.Length == fileSize)
            {
                allDownloadSize = fileSize;
                Thread.Sleep(1100);
                isComplete = true;
                isExit = true;
                SetLog("文件已下载，完毕！");
            }
            else if (downUrls.Count == 0)
            {
                errorMsg = "暂无视频可供选择";
                isError = true;
                Stop();
                isPause = true;
                SetLog("暂无视频可供选择");
            }
            else
            {
                // The free-space check runs only after fileSize is known from probing.
                if (NewC.GetHardDiskFreeSpace(savePath) < fileSize)
                {
                    errorMsg = Language.GetMsg("磁盘容量不足！");
                    isError = true;
                    Stop();
                    isPause = true;
                    return;
                }
                SetLog(string.Format("开启 {0} 个下载线程！", maxThreadNum));
                string tempFileName = NewC.GetTempFilePath(Dinfo.Pinfo);

                for (int i = 0; i < maxThreadNum; i++)
                {
                    string filePath = string.Format("{0}_{1}.temp", tempFileName, i);
                    downloadTempFiles.Add(filePath);
                    // Example: fileSize 1000 with 3 threads gives average 333 and last 1, so the
                    // ranges are 0-332, 333-665 and 666-1000. Only the last range absorbs the
                    // remainder, and its end equals fileSize.
                    long average = fileSize / maxThreadNum;
                    long last = fileSize % maxThreadNum;
                    List<long> range = new List<long>();

                    range.Add(i * average);
                    if ((maxThreadNum - 1) == i)
                        range.Add((i * average + average + last));
                    else
                        range.Add((i * average + average - 1));
                    // The pair is copied into an array because Download reads its argument as
                    // object[] { path, long[] }.
                    long[] lds = new long[] { range[0], range[1] };
                    SetLog(string.Format("线程{0}-{1}！", range[0], range[1]));
                    Thread t = new Thread(Download) { IsBackground = true };
                    threads.Add(t);
                    t.Start(new object[] { filePath, lds });
                    // The threads start one second apart.
                    Thread.Sleep(1000);
                }
            }
        }

        public delegate void FilterURLHandler(List<string> tempUrl, List<string> downUrls);
        FilterURLHandler filterURLHandler;

        //委托执行片段
        [MethodImpl(MethodImplOptions.NoInlining)]
        void FilterURL(List<string> tempUrl, List<string> downUrls)
        {
            // Each candidate gets a GET with 5 s timeouts. URLs that fail or report a
            // ContentLength different from fileSize are dropped silently.
            foreach (string url in tempUrl)
            {
                try
                {
                    HttpWebRequest request = Create(url) as HttpWebRequest;
                    request.Timeout = 5000;
                    request.ReadWriteTimeout = 5000;
                    request.Referer = String.Format("https://www.bilibili.com/video/av{0}", Dinfo.Pinfo.Av);
                    request.UserAgent = PubliConfig.HTTP_UserAgent;
                    HttpWebResponse wbdata = (HttpWebResponse)request.GetResponse();

                    if (fileSize == 0)
                    {
                        fileSize = wbdata.ContentLength;
                    }
                    if (wbdata.ContentLength == fileSize)
                    {
                        downUrls.Add(url);
                    }
                    // The request is aborted without reading the body; only the status and headers
                    // were needed.
                    request.Abort();
                    wbdata.Close();
                }
                catch { }
            }
        }

        //筛选可用的URL
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetDownUrls()
        {
            try
            {
                int tempNum = 0;

                bilibiliDownInfo res;
                List<string> downUrls;
                List<string> oneStepUrl;

                while (true)
                {
                    res = null;
                    //从bilibili获取该视频的下载地址
                    while ((res == null || res.Durls.Count == 0) && tempNum++ < 10)
                    {
                        res = Bilibili.GetDownInfo(Dinfo.Pinfo, Dinfo.have1080P && Dinfo.is1080P);
                        if (res.Durls.Count == 0)
                        {
                            Thread.Sleep(1000);
                        }
                    }

                    //真实可用的下载地址集合
                    downUrls = new List<string>();
                    //理论可能可用的URL
                    List<string> tempUrl = new List<string>();
                    oneStepUrl = new List<string>();

                    //将火牛的URL排到最后
                    foreach (string sourceDownUrl in res.Durls[partIndex].Urls)
                    {
                        // Candidate order matters because DownloadForRestClient always tries
                        // downUrls[0] first; hosts containing "mirror1080" are collected apart and
                        // appended after the others.
                        if (new Uri(sourceDownUrl).Host.ToLower().Contains("mirror1080"))
                        {
                            oneStepUrl.Add(sourceDownUrl);
                        }
                        else
                            tempUrl.Add(sourceDownUrl);
                    }

                    foreach (string s in oneStepUrl)
                    {
                        tempUrl.Add(s);
                    }

                    filterURLHandler = new FilterURLHandler(FilterURL);
                    filterURLHandler(tempUrl, downUrls);

                    // An empty probe result falls back to the last working list. A non-empty
                    // result becomes the new fallback, so the returned list is the same instance
                    // as bakDownUrls and the rotation in DownloadForRestClient reorders it too.
                    if (downUrls.Count == 0)
                    {
                        downUrls = bakDownUrls;
                    }
                    else
                    {
                        bakDownUrls = downUrls;
                    }

                    if (downUrls.Count != 0)
                        break;

                    // With no working URL and no fallback, the whole lookup repeats every 5 s
                    // until some URL answers.
                    Thread.Sleep(5000);
                }
                Debug.WriteLine("真实可用url：" + downUrls[0]);
                return downUrls;
            }
            catch
            {
                return bakDownUrls;
            }
        }

        /// <summary>
        /// 线程下载方法
        /// </summary>
        /// <param name="o"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Download(object o)
        {
            string filePath = (o as object[])[0] as string;
            long[] range = (o as object[])[1] as long[];
            // length is one less than the byte count because range ends are inclusive.
            long length = range[1] - range[0];

            long needLength = length;
            long partialLength = (long)(PubliConfig.DLength * 1024 * 1024);//按 DLength MB 分段多次下载

            List<string> downloadFiles = new List<string>();

            while (needLength > 0)
            {
                if (isPause)
                {
                    Stop();
                    return;
                }
                // Example: range 0-2,500,000 with 1 MB chunks gives chunks 0-1,048,575, then
                // 1,048,576-2,097,151, then 2,097,152-2,500,000. The third chunk's end 3,145,727
                // is clamped to range[1], and needLength goes negative, ending the loop.
                long tempEnd = length - needLength + partialLength + range[0] - 1;
                if (tempEnd > range[1])
                    tempEnd = range[1];
                long[] range2 = new long[2];
                range2[0] = length - needLength + range[0];
                range2[1] = tempEnd;
                needLength = needLength - partialLength;
                string filePath2;
                // Chunk files are named after the thread's temp path with ".temp" removed and
                // ".start-end" appended, which keeps each chunk distinct.
                filePath2 = filePath.Replace(".temp", "") + string.Format(".{0}-{1}", range2[0], range2[1]);

                downloadFiles.Add(filePath2);
                // URLs are probed again for every chunk. fileSize is already set, so only URLs
                // still reporting that same length are kept.
                bool b = DownloadForRestClient(GetDownUrls(), filePath2, range2);
                if (!b)
                {
                    errorMsg = "下载失败！";
                    // If the failure came from a pause, isError stays false so the task reads as
                    // paused, not failed.
                    if (!isPause)
                        isError = true;
                    Stop();
                    isPause = true;
                    SetLog(string.Format("{0}线程下载失败！", filePath));
                    return;
                }
            }
            // The chunks are merged in the order they were added, which is ascending byte order.
            mergeFile(filePath, downloadFiles);
            DownloadComplete();
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="downUrls"></param>
        /// <param name="filePath"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DownloadForRestClient(List<string> downUrls, string filePath, long[] range)
        {
            NewC.CheckDownloadDir(filePath);

            if (downUrls.Count == 0)
            {
                SetLog("空的下载地址！");
                return false;
            }
            if (isPause) return false;

            long length = range[1] - range[0];
            long downloadLength = 0;
            int index = 0;
            // Each pass is one attempt; a failed attempt loops back through continue.
            while (downloadLength < length)
            {
                string downUrl = downUrls[0];

                // The bytes counted by the failed attempt are subtracted first, so allDownloadSize
                // does not count a retried chunk twice.
                Interlocked.Add(ref allDownloadSize, -downloadLength);
                downloadLength = 0;

                FileInfo fi = new FileInfo(filePath);
                // A chunk file holding length+1 bytes is already complete; for example, chunk
                // 0-1,048,575 is 1,048,576 bytes. It is counted and skipped.
                if (fi.Exists && fi.Length == (length + 1))
                {
                    Interlocked.Add(ref allDownloadSize, fi.Length);
                    SetLog(string.Format("{0}线程已完成！", filePath));
                    return true;
                }

                // FileMode.Create truncates any partial data from an earlier attempt. The stream
                // is registered so that Stop can close it.
                FileStream fs = new FileStream(filePath, System.IO.FileMode.Create);
                lock (fileStreams) fileStreams.Add(fs);

                var client = new RestClient(downUrl);
                client.ReadWriteTimeout = 15000;
                client.Timeout = 15000;
                client.UserAgent = PubliConfig.HTTP_UserAgent;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Referer", String.Format("https://www.bilibili.com/video/av{0}", Dinfo.Pinfo.Av));
                request.AddHeader("Range", string.Format("bytes={0}-{1}", range[0], range[1]));
                // The body is streamed in 10 KB reads and written straight to the chunk file, with
                // throttling between reads.
                request.ResponseWriter = (stream) =>
                {
                    int partialLength = 10240;//按10K多次下载
                    byte[] nbytes = new byte[partialLength];
                    int nReadSize = stream.Read(nbytes, 0, partialLength);
                    while (nReadSize > 0)
                    {
                        if (isPause)
                            return;

                        //全局下载流量控制
                        if (PubliConfig.NewMaxSpeed > 0)
                        {
                            // The global cap is in bytes (NewMaxSpeed 2 means 2,097,152). The
                            // shared counter grows only while the cap is enabled.
                            while (PublicVar.DownLength > PubliConfig.NewMaxSpeed * 1024 * 1024)//按字节算
                            {
                                Thread.Sleep(100);
                            }

                            Interlocked.Add(ref PublicVar.DownLength, nReadSize);
                        }

                        //使用多线程下载，不够限制流的宽带 ,slow
                        while (DownLength > 358400)
                        {
                            Thread.Sleep(100);
                        }

                        Interlocked.Add(ref allDownloadSize, nReadSize);
                        Interlocked.Add(ref DownLength, nReadSize);
                        downloadLength += nReadSize;
                        fs.Write(nbytes, 0, nReadSize);
                        nReadSize = stream.Read(nbytes, 0, partialLength);
                    }
                };
                var response = client.Execute(request);
                fs.Close();
                if (isPause) return false;

                // Both counts are accepted. A normal chunk such as 0-1,048,575 returns length+1
                // bytes. The last thread's range ends at fileSize, one past the last byte, so the
                // server sends only length bytes.
                if (downloadLength == length + 1 || downloadLength == length)
                {
                    SetLog(string.Format("{0}线程已完成！", filePath));
                    return true;
                }
                else if (index++ < PubliConfig.MaxDownloadErrorNum)
                {
                    SetLog(string.Format("{0}线程失败,但未超出限制次数{1}", filePath, PubliConfig.MaxDownloadErrorNum));
                    string errorDownloadUrl = downUrls[0];
                    downUrls.Remove(errorDownloadUrl);
                    downUrls.Add(errorDownloadUrl);
                    Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    SetLog(string.Format("{0}线程失败,超出限制次数{1}", filePath, PubliConfig.MaxDownloadErrorNum));
                    return false;
                }

            }
            // Reached when the loop condition fails. For example, a chunk whose start equals its
            // end has length 0 and never enters the loop, or an attempt wrote more than length+1
            // bytes.
            SetLog(string.Format("{0}线程失败,已重试{1}次,限制次数{2}", filePath, index, PubliConfig.MaxDownloadErrorNum));
            if (index % 5 == 0)
            {
                downUrls = GetDownUrls();
                SetLog("重新获取下载地址！");
            }
            return false;
        }

        /// <summary>
        /// 线程下载完成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void DownloadComplete()
        {
            SetLog("文件下载完成！");
            // The lock ensures exactly one thread sees the count reach maxThreadNum and runs the
            // final merge. downloadTempFiles is in range order, so the merged file is too.
            lock (completeThreadNum_lock)
            {
                if (++completeThreadNum == maxThreadNum)
                {
                    mergeFile(savePath, downloadTempFiles);
                    isComplete = true;
                    isExit = true;
                    SetLog("文件合并成功！");
                }
            }
        }

        /// <summary>
        /// 合并文件
        /// </summary>
        /// <param name="savePath">要保存的文件路径（包含文件名）</param>
        /// <param name="fileList">要合并的文件名集合</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void mergeFile(string savePath, List<string> fileList)
        {
            NewC.CheckDownloadDir(savePath);
            FileInfo fileInfo = new FileInfo(savePath);
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();

            // FileMode.Create truncates any existing target before the parts are appended.
            Stream stream = new FileStream(savePath, System.IO.FileMode.Create);
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                foreach (string filePath in fileList)
                {
                    // Each part is retried until it is appended or the application exits. On exit
                    // the remaining parts are skipped and the output stays partial.
                    while (!PublicVar.IsExit)
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(filePath, FileMode.Open))
                            {
                                using (BinaryReader br = new BinaryReader(fs))
                                {
                                    // Each part is read whole into memory, and the int cast limits
                                    // a part to int.MaxValue bytes.
                                    bw.Write(br.ReadBytes((int)fs.Length));
                                    br.Close();
                                }
                                fs.Close();
                            }

                            try
                            {
                                // The part has already been appended, so a failed delete is only
                                // logged and leaves a stray file.
                                File.Delete(filePath);
                            }
                            catch (Exception ex)
                            {
                                SetLog(string.Format("删除流失败！{0}:{1}", ex.Message, filePath));
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            // After a failure, the code forces two collections and waits one
                            // second before trying the same part again.
                            GC.Collect();
                            GC.Collect();
                            Thread.Sleep(1000);
                            SetLog(string.Format("合并文件失败！{0}:{1}", ex.Message, filePath));
                        }
                    }
                }
                bw.Close();
                SetLog(string.Format("{0}文件合并成功！", savePath));
            }
        }
        #endregion
    }
}
