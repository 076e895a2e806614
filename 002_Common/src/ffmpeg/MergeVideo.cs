/*
 * Merges video into one MP4 by running ffmpeg on a background thread with the video stream copied,
 * writing first to a temporary file beside the destination. One constructor takes a single input
 * and a size supplied by the caller. The other writes a concat list file for several inputs and
 * sums their sizes in KB. A reader thread turns the kB counts in ffmpeg's final statistics line
 * into progress and may call Complete itself, as the worker does after a zero exit code; a lock
 * lets only the first call proceed. Complete replaces the destination with the temporary file and
 * deletes the listed inputs, retrying each second until that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Common;

namespace Common.ffmpeg
{

    #region 合并视频文件
    public class MergeVideo
    {
        /// <summary>
        /// Set once inside Complete's lock or by the worker's catch; it also ends the stderr reader
        /// loop.
        /// </summary>
        public bool isComplete;
        /// <summary>
        /// Raised only after the temporary file has been moved into place and the listed inputs
        /// deleted.
        /// </summary>
        public bool isExit;
        public bool isError;
        public string errStr;

        public string progressStr;
        public float progress; 

        /// <summary>
        /// Inputs of a multi-file merge, deleted after success. The list is empty in the
        /// single-input form, and empty also switches off concat mode. It doubles as Complete's
        /// lock object, so it must not be reassigned once Start has run.
        /// </summary>
        List<string> files;

        string fromFilePath;   
        string saveFilePath;
        string tempFilePath;
        string ffmpegFilePath;
        /// <summary>
        /// Expected output size in KB; it is the denominator when progress is measured against
        /// ffmpeg's kB counts.
        /// </summary>
        long length; 
        Process p;


        public MergeVideo(string _fromFilePath, string _saveFilePath, long _length)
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
            tempFilePath = "";            
            ffmpegFilePath = PubliConfig.FFMPEGFilePath;
            length = 0;
            p = new Process();


            fromFilePath = _fromFilePath;
            saveFilePath = _saveFilePath;
            length = _length;
            // The temporary name is "<Random>_<extension>" in the destination's folder, e.g.
            // "<Random>_.mp4" for a .mp4 destination, since GetExtension keeps the dot. "/" is
            // used as the path separator.
            tempFilePath = string.Format("{0}/{1}_{2}", Path.GetDirectoryName(saveFilePath), PubliConfig.Random, Path.GetExtension(saveFilePath));
        }
        
        public MergeVideo(List<string> _files, string _saveFilePath)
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
            tempFilePath = "";
            ffmpegFilePath = PubliConfig.FFMPEGFilePath;
            length = 0;
            p = new Process();


            // The list file goes to PubliConfig.TempDir with a random part in its name; the format
            // places the name directly after TempDir with no separator added.
            string fromfilesinfo = string.Format("{0}files_{1}.txt", PubliConfig.TempDir, PubliConfig.Random);
            NewC.CheckDownloadDir(fromfilesinfo);
            File.WriteAllText(fromfilesinfo, ListToString(_files));
            
            fromFilePath = fromfilesinfo;
            saveFilePath = _saveFilePath;
            files = _files;

            // FileInfo.Length throws FileNotFoundException for a missing input, so the constructor
            // fails before any ffmpeg run.
            foreach (string file in _files)
            {
                length += new FileInfo(file).Length;
            }
            // Bytes to KB with integer division: inputs of 3,000,000 and 2,000,000 bytes give
            // 5,000,000 / 1024 = 4882.
            length = length / 1024;

            tempFilePath = string.Format("{0}/{1}_{2}", Path.GetDirectoryName(saveFilePath), PubliConfig.Random, Path.GetExtension(saveFilePath));
        }

        /// <summary>
        /// Concat-list lines: one "file '&lt;path&gt;'" per input, CRLF-terminated, in list order,
        /// which sets the merge order.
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
            Thread t = new Thread(new ThreadStart(Thread_MergeVideo));
            t.IsBackground = true;
            t.Start();
        }

        private void Thread_MergeVideo()
        {
            NewC.CheckDownloadDir(saveFilePath);

            try
            {
                p.StartInfo.FileName = ffmpegFilePath;
                // With inputs listed, "-f concat -safe 0 " is put in front so ffmpeg reads the
                // list file and accepts absolute paths in it. Otherwise fromFilePath is an
                // ordinary input. The output goes to tempFilePath, not the destination.
                p.StartInfo.Arguments = String.Format("{2}-i \"{0}\" -vcodec copy -f mp4 \"{1}\"", fromFilePath, tempFilePath, files.Count > 0 ? "-f concat -safe 0 " : "");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();


                Thread tt = new Thread(new ThreadStart(Thread_GetOutput));
                tt.IsBackground = true;
                tt.Start();

                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                // A non-zero exit takes the catch path, so the destination and the inputs are left
                // untouched.
                if (exitCode != 0) throw new Exception(string.Format("ffmpeg exit code {0}", exitCode));

                Complete();

            }
            catch (Exception ex)
            {
                isComplete = isError = true;
                errStr = ex.Message;
            }
        }
        
        private void Thread_GetOutput()
        {
            while (!isComplete)
            {
                try
                {
                    string line = p.StandardError.ReadLine();


                    //检测执行完成 video:0kB audio:6739kB global headers:0kB muxing overhead 1.504919%
                    MatchCollection matchs = Regex.Matches(line.ToLower(), @"video:(\d+)kb");
                    if (matchs.Count == 0)
                    { 
                        // An audio-only run has no video count, so "global headers:<n>kB" on that
                        // same line marks the end and triggers Complete; its count is then used
                        // for progress below.
                        matchs = Regex.Matches(line.ToLower(), @"global headers:(\d+)kb");
                        if (matchs.Count > 0)
                        { Complete(); }
                    }


                    if (matchs.Count > 0)
                    {
                        // Example: with length 4882 and "video:2441kb", progress is 50; counts
                        // above length are clamped to 100.
                        long _nowLength = Convert.ToInt64(matchs[0].Groups[1].Value); 

                        progress = ((float)_nowLength / (float)length) * 100; 
                        if (progress > 100) progress = 100;
                        progressStr = string.Format("{0}/{1} 秒 ({2}%)", _nowLength, length, progress.ToString("#0.##"));
                        Debug.WriteLine(progressStr);

                        //检测完成 audio:1222kB subtitle:0kB other streams:0kB global headers:0kB muxing overhead 4.525421%
                        if (matchs[0].ToString().Contains("overhead")) { Complete(); }
                    }
                }
                catch { }
                Thread.Sleep(10);
            }
        }
        
        /// <summary>
        /// Both the worker and the reader thread can reach this method. The lock makes checking and
        /// setting isComplete atomic, so only one caller moves files.
        /// </summary>
        private void Complete()
        {
            lock (files)
            {
                if (isComplete == true) { return; }
                isComplete = true;
            }


            // Retries once a second with no limit until the replacement and every deletion succeed
            // in one pass.
            while (true)
            {
                try
                {
                    // The existing destination is removed first because File.Move does not
                    // overwrite.
                    if (File.Exists(saveFilePath)) File.Delete(saveFilePath);
                    File.Move(tempFilePath, saveFilePath);

                    foreach (string file in files)
                    { File.Delete(file);}

                    isExit = true;
                }
                catch
                {
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }
    }
    #endregion
}
