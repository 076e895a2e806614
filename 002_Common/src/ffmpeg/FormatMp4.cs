/*
 * Rewrites a file in place as MP4 with the video stream copied. The constructor renames the input
 * to "<path>.big", and ffmpeg, run on a background thread, writes the result back under the
 * original name. A second thread parses ffmpeg's stderr into duration and progress, sharing the
 * Process and isComplete with the worker. On a zero exit code Complete finishes the job and raises
 * isExit. On a failure the worker removes the partial output, renames the .big file back, and sets
 * isComplete and isError; the .big copy is not deleted on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Common.ffmpeg
{
    #region 格式化为MP4
    public class FormatMp4
    {
        /// <summary>
        /// Set by Complete or by the worker's catch; it also ends the stderr reader loop.
        /// </summary>
        public bool isComplete;
        public bool isExit;
        public bool isError;
        public string errStr;

        public string progressStr;
        public float progress; 

        List<string> files;
        string fromFilePath;    
        string saveFilePath; 
        string ffmpegFilePath;
        /// <summary>
        /// Whole seconds from ffmpeg's Duration line; 0 until that line is read.
        /// </summary>
        long duration; 
        Process p;


        public FormatMp4(string _fromFilePath)
        {
            isComplete = false;
            isExit = false;
            isError = false;
            errStr = "";

            progressStr = "";
            progress = 0;

            files = new List<string>();
            fromFilePath = "";
            saveFilePath = "";
            ffmpegFilePath = PubliConfig.FFMPEGFilePath;
            duration = 0;
            p = new Process();


            //对文件重命名
            string newfilename = _fromFilePath + ".big";
            if (File.Exists(newfilename)) { File.Delete(newfilename); }
            File.Move(_fromFilePath, newfilename);
            fromFilePath = newfilename;
            // The output takes the input's original name; e.g. "v.mp4" is read from "v.mp4.big"
            // and written back to "v.mp4".
            saveFilePath = _fromFilePath;
        }

        /// <summary>
        /// Builds ffmpeg concat-list text: one "file '&lt;path&gt;'" line per entry, each ending in
        /// CRLF.
        /// </summary>
        private string ListToString(List<string> Files)
        {
            StringBuilder str = new StringBuilder();

            foreach (string f in Files)
            {
                str.Append(string.Format("file '{0}'\r\n", f));
            }

            return str.ToString();
        }

        public void Start()
        {
            Thread t = new Thread(new ThreadStart(Thread_FormatMp4));
            t.IsBackground = true;
            t.Start();
        }
        private void Thread_FormatMp4()
        {
            NewC.CheckDownloadDir(saveFilePath);

            try
            {
                p.StartInfo.FileName = ffmpegFilePath;
                // The same copy-remux as a plain conversion; input and output paths differ only
                // because of the rename in the constructor.
                p.StartInfo.Arguments = String.Format("-i \"{0}\" -vcodec copy -f mp4 \"{1}\"", fromFilePath, saveFilePath);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();


                // Started after p.Start, because StandardError exists only once the process runs.
                Thread tt = new Thread(new ThreadStart(Thread_GetOutput));
                tt.IsBackground = true;
                tt.Start();

                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                // A non-zero exit takes the catch path, which restores the input's name.
                if (exitCode != 0) throw new Exception(string.Format("ffmpeg exit code {0}", exitCode));

                Complete();

            }
            catch (Exception ex)
            {
                // File.Delete does not throw when the partial output is absent, so the restore
                // also works if ffmpeg never created it.
                if (File.Exists(fromFilePath)) { File.Delete(saveFilePath); File.Move(fromFilePath, saveFilePath); } // 失败时原文件改回原名
                isComplete = isError = true;
                errStr = ex.Message;
            }
        }
        
        private void Thread_GetOutput()
        {
            // Ends when isComplete is set. A null line after stderr closes throws inside the try
            // and is swallowed, and the loop polls again after 10 ms.
            while (!isComplete)
            {
                try
                {
                    string line = p.StandardError.ReadLine();

                    //抓取视频长度信息   Duration: 03:40:27.29
                    MatchCollection matchs = Regex.Matches(line.ToLower(), @"duration: (\S+), start");
                    if (matchs.Count > 0)
                    {
                        duration = StrTimeToSecond(matchs[0].Groups[1].Value);
                    }

                    //抓取视频大小信息   size= N/A time=01:36:01.63 bitrate= 0.0kbits/s
                    matchs = Regex.Matches(line.ToLower(), @"size=\s*(\S+) time=([0-9\:\.]+) bitrate");
                    if (matchs.Count > 0)
                    {
                        long _nowLength = StrTimeToSecond(matchs[0].Groups[2].Value);
                        // Example: Duration 00:10:00.00 gives 600 and time=00:04:30.50 gives 270,
                        // so progress is 270 / 600 * 100 = 45.
                        progress = ((float)_nowLength / (float)duration) * 100; 
                        progressStr = string.Format("{0}/{1} 秒 ({2}%)", _nowLength, duration, progress.ToString("#0.##"));

                        //检测执行完成 video:0kB audio:6739kB global headers:0kB muxing overhead 1.504919%
                        if (matchs[0].ToString().Contains("overhead"))
                        { Complete(); }
                    }

                }
                catch { }
                Thread.Sleep(10);
            }
        }

        
        private void Complete()
        {
            // A repeat call returns at once, so the fallback rename below is attempted only once.
            if (isComplete == true) { return; }

            // If ffmpeg produced no output file, the untouched .big input is moved back under the
            // original name, so that path still holds a file.
            if (!File.Exists(saveFilePath))
            {
                File.Move(fromFilePath, saveFilePath);
            }

            isComplete = true;
            // Unlike the error path, success raises isExit as well.
            isExit = true;
        }

        /// <summary>
        /// Converts "hh:mm:ss.ff" to whole seconds and drops the fraction, e.g. "00:04:30.50" gives
        /// 270. InvariantCulture keeps "." as the decimal separator, and malformed text throws into
        /// the reader's catch.
        /// </summary>
        private long StrTimeToSecond(string time)
        {
            string[] hms = time.Split(':');
            return (long)(Convert.ToInt64(hms[0]) * 3600 + Convert.ToInt64(hms[1]) * 60 + Convert.ToDouble(hms[2], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
    #endregion



}
