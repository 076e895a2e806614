/*
 * Extracts audio from a media file into an MP3 by running ffmpeg on a background thread, then
 * checks the result by probing the MP3's length with a second ffmpeg run. While the conversion
 * runs, a reader thread parses the input's Duration and the progress lines from stderr into the
 * public progress fields. The output is accepted when its length is at least 70% of the input's,
 * or when the input duration was never read. Otherwise an error message is built from both
 * lengths. Every path ends with isComplete set; isError marks a failure and errStr holds its text.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;

namespace Common.ffmpeg
{
    #region 从视频文件中获取音频存储为MP3文件
    public class GenMp3File
    {
        /// <summary>
        /// Set only after the output check or on an exception, so the reader thread keeps looping
        /// until then.
        /// </summary>
        public bool isComplete;
        public bool isError;
        public string errStr;

        public string progressStr;
        public float progress; 

        string fromFilePath;
        string saveFilePath; 
        string ffmpegFilePath;
        /// <summary>
        /// Input length in whole seconds from ffmpeg's Duration line. It is 0 until read, and 0
        /// turns off the length check.
        /// </summary>
        long duration;
        Process p;


        public GenMp3File(string _fromFilePath, string _saveFilePath)
        {
            isComplete = false;
            isError = false;
            errStr = "";

            progressStr = "";
            progress = 0;

            fromFilePath = "";
            saveFilePath = "";
            ffmpegFilePath = PubliConfig.FFMPEGFilePath;
            duration = 0;
            p = new Process();


            fromFilePath = _fromFilePath;
            saveFilePath = _saveFilePath;
        }
        
        public void Start()
        {
            Thread t = new Thread(new ThreadStart(Thread_GetAudio));
            t.IsBackground = true;
            t.Start();
        }
        
        private void Thread_GetAudio()
        {            
            NewC.CheckDownloadDir(saveFilePath);

            try
            {
                p.StartInfo.FileName = ffmpegFilePath;
                // -f mp3 forces the MP3 muxer whatever the output file's extension.
                p.StartInfo.Arguments = String.Format("-i \"{0}\" -f mp3 \"{1}\"", fromFilePath, saveFilePath);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();


                Thread tt = new Thread(new ThreadStart(Thread_GetOutput));
                tt.IsBackground = true;
                tt.Start();

                // Success is judged by the duration check that follows rather than by ffmpeg's
                // exit code.
                p.WaitForExit();
                p.Close();


                //检查是否有破损？
                long sfileDuration = 0;
                // sfileDuration is set whether the check passes or fails, so it holds the probed
                // MP3 length for the message below.
                if (CheckMp3File(out sfileDuration))
                {
                    progress = 100;
                    isComplete = true;
                }
                else
                {
                    // The localized message template has "{0}" replaced by the input's seconds and
                    // "{1}" by the MP3's seconds.
                    errStr = Language.GetMsg("2b3e9e77f54e4c5ea270374fb0598d9d").Replace("{0}", duration.ToString()).Replace("{1}", sfileDuration.ToString());
                    isError = isComplete = true;
                }
            }
            catch (Exception ex)
            {
                isError = isComplete = true;
                errStr = ex.Message;
            }
        }
        
        private void Thread_GetOutput()
        {
            // A null line after stderr closes, or after p.Close, throws inside the try and is
            // swallowed; the loop polls every 10 ms until isComplete is set.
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
                        // Example: a 300-second input at time=00:01:15.00 gives 75 / 300 * 100 =
                        // 25.
                        progress = ((float)_nowLength / (float)duration) * 100; 
                        progressStr = string.Format("{0}/{1} 秒 ({2}%)", _nowLength, duration, progress.ToString("#0.##"));
                    }

                }
                catch { }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns false only when the input duration is known and the MP3 is under 70% of it. A
        /// 600-second input with a 400-second MP3 gives 66.67 and fails, while a 420-second MP3
        /// gives 70 and passes.
        /// </summary>
        private bool CheckMp3File(out long genMp3Duration)
        {
            genMp3Duration = GetMp3FileDuration();

            if (duration > 0)
            {
                if ((((float)genMp3Duration / (float)duration) * 100) < 70)
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Runs ffmpeg with an input and no output, which makes it print the input's details,
        /// including Duration, to stderr. Returns that length in seconds, or 0 if no Duration line
        /// is found or anything throws.
        /// </summary>
        private long GetMp3FileDuration()
        {
            try
            {
                Process p = new Process(); // 输出线程仍在读字段 p 的输出, 这里用自己的进程
                p.StartInfo.FileName = ffmpegFilePath;
                p.StartInfo.Arguments = String.Format("-i \"{0}\"", saveFilePath);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // Reading stderr to the end before WaitForExit keeps ffmpeg from blocking on a
                // full pipe buffer.
                string line = p.StandardError.ReadToEnd();
                p.WaitForExit();
                p.Close();

                //抓取视频长度信息   Duration: 03:40:27.29
                MatchCollection matchs = Regex.Matches(line.ToLower(), @"duration: (\S+), start");
                if (matchs.Count > 0)
                {
                    return StrTimeToSecond(matchs[0].Groups[1].Value);
                }
                return 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Converts "hh:mm:ss.ff" to whole seconds and drops the fraction: "00:01:15.90" gives 75.
        /// InvariantCulture fixes "." as the decimal separator, and malformed text throws to the
        /// caller's catch.
        /// </summary>
        private long StrTimeToSecond(string time)
        {
            string[] hms = time.Split(':');
            return (long)(Convert.ToInt64(hms[0]) * 3600 + Convert.ToInt64(hms[1]) * 60 + Convert.ToDouble(hms[2], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
    #endregion

}
