/*
 * Runs an external ffmpeg executable, whose path comes from PubliConfig, to remux media without
 * re-encoding. It can join pieces through a concat list file, convert a stream to H.264 Annex B
 * output, rewrite a file as MP4 in place, and turn an FLV into MP4. Each job starts a hidden
 * process and waits for it, reading the exit code where the result depends on it. MerGer and
 * GetAudio wait with a timeout scaled by input size and start a fresh process after each timeout.
 * GetAudio and FlvToMp4 run a randomly named copy of the executable, so Kill can end that copy by
 * its process name. Failures mostly end in a caught exception that becomes false or a silent
 * return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Common
{
    public static class Cffmpeg
    {
        //视频合并
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool MerGer(List<string> Files, String ToFilesPath, long FileLength = 0, bool delFiles = false)
        {
            try
            {
                NewC.CheckDownloadDir(ToFilesPath);//判断目录
                // Timeout in ms comes from FileLength: above 214572800 it is 300000, above
                // 114572800 it is 150000, otherwise 100000.
                int timeout;
                // For example, a FileLength of 150000000 passes only the lower threshold, so the
                // first wait is 150000 ms.
                if (FileLength > 214572800)
                    timeout = 300000;
                else if (FileLength > 114572800)
                    timeout = 150000;
                else
                    timeout = 100000;

                string listFilePath;
                Process process;
                // Each attempt writes a fresh list file with a random name and starts ffmpeg on
                // it. When the wait runs out, the process is killed and the loop starts over with
                // the wait 600 ms longer. The loop ends only once ffmpeg exits within a wait or
                // something throws.
                while (true)
                {
                    // NextDouble().ToString() yields a name such as ffmpegGer0.5123, appended
                    // directly to TempDir.
                    listFilePath = PubliConfig.TempDir + "ffmpegGer" + new Random().NextDouble().ToString();
                    NewC.CheckDownloadDir(listFilePath);
                    File.WriteAllText(listFilePath, ListToString(Files));
                    process = new Process();
                    process.StartInfo.FileName = PubliConfig.FFMPEGFilePath;
                    process.StartInfo.ErrorDialog = false;
                    // The concat demuxer reads the list file, and -safe 0 lets it accept any path
                    // listed there. -codec copy joins the streams without re-encoding, and
                    // aac_adtstoasc rewrites the AAC headers for the MP4-style output.
                    process.StartInfo.Arguments = string.Format(@"-f concat -safe 0 -i ""{0}"" -codec copy -bsf:a aac_adtstoasc ""{1}""", listFilePath, ToFilesPath);
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    if (process.WaitForExit(timeout))
                        break;
                    timeout += 600;
                    // Kill throws if the process ended between the wait and this call; that
                    // exception is ignored.
                    try { process.Kill(); } catch { }
                }
                // ExitCode is read before Close, which releases the process handle it comes from.
                int exitCode = process.ExitCode;
                process.Close();
                // The list file exists only for this run and is removed whatever the result.
                try { File.Delete(listFilePath); } catch { }
                // Pieces are removed only after a merge that succeeded. A failed delete is
                // ignored so the remaining files are still tried.
                if (delFiles && exitCode == 0)
                {
                    foreach (string file in Files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }
                // True means the encoder exited within the timeout and without an error.
                return exitCode == 0;
            }
            catch
            {
                // Any exception, such as ffmpeg failing to start or the list file not being
                // writable, is reported as false.
                return false;
            }
        }

        #region 生成合并视频文件txt
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ListToString(List<string> Files)
        {
            // Builds the concat list with one line per path, in the given order. For example,
            // Files [a.ts, b.ts] yields file 'a.ts' and file 'b.ts', each ending in CRLF. An empty
            // list gives an empty string.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string Value in Files)
                stringBuilder.Append(string.Format("file '{0}'\r\n", Value));
            return stringBuilder.ToString();
        }
        #endregion

        //视频合并到音频
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetAudio(string FilesPath, string ToFilesPath, long Mp4FileLength)
        {
            // This call sits outside the try, so an exception from it reaches the caller instead
            // of becoming false.
            NewC.CheckDownloadDir(ToFilesPath);//判断目录
            // Uses the same size-based timeout as MerGer, and each retry below also adds 600 ms.
            int timeout;
            if (Mp4FileLength > 214572800)
                timeout = 300000;
            else if (Mp4FileLength > 114572800)
                timeout = 150000;
            else
                timeout = 100000;
            try
            {
                Process process;
                string ffmpegCopyPath;
                while (true)
                {
                    process = new Process();
                    // Each attempt runs its own copy of ffmpeg under a random name. The name-based
                    // Kill below then targets this copy rather than other running ffmpeg
                    // processes.
                    ffmpegCopyPath = PubliConfig.TempDir + "\\" + "ffmpegGetAuClone" + new Random().NextDouble().ToString() + ".exe";
                    File.Copy(PubliConfig.FFMPEGFilePath, ffmpegCopyPath);
                    Thread.Sleep(1000);
                    process.StartInfo.FileName = ffmpegCopyPath;
                    // -vbsf h264_mp4toannexb converts the H.264 stream from MP4 length-prefixed
                    // form to Annex B start codes, while both streams are copied unchanged.
                    process.StartInfo.Arguments = string.Format("-i \"{0}\" -vcodec copy -acodec copy -vbsf h264_mp4toannexb \"{1}\"", FilesPath, ToFilesPath);
                    process.StartInfo.ErrorDialog = false;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    if (process.WaitForExit(timeout))
                        break;
                    timeout += 600;
                    // Process.GetProcessesByName expects the name without .exe, hence the
                    // extension is stripped. The copy is then deleted, so the next attempt makes a
                    // new one.
                    Kill(Path.GetFileNameWithoutExtension(ffmpegCopyPath));
                    try { File.Delete(ffmpegCopyPath); } catch { }
                }
                process.Close();
                try
                {
                    File.Delete(ffmpegCopyPath);
                }
                catch
                {
                }
                // The exit code is not read, so true means only that ffmpeg finished within a
                // wait.
                return true;
            }
            catch
            {
                return false;
            }
        }

        //格式化Mp4
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FormatMp4(string FilePath)
        {
            try
            {
                // Remuxes into FilePath + ".tmp"; only when that succeeded it deletes the original,
                // then renames the result, so the file keeps its original name. The wait has no timeout.
                string destFileName = FilePath + ".tmp";
                Process process = new Process();
                process.StartInfo.FileName = PubliConfig.FFMPEGFilePath;
                process.StartInfo.Arguments = string.Format("-i \"{0}\" -codec copy -f mp4 \"{1}\"", FilePath, destFileName);
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Close();
                Thread.Sleep(2000);
                // On failure only the temp output is removed and the original stays untouched;
                // File.Delete on a missing file does not throw.
                if (exitCode != 0 || !File.Exists(destFileName)) { File.Delete(destFileName); return; }
                // An exception in the delete or move is swallowed by the catch below. If it
                // happens after this delete, only the .tmp output remains.
                File.Delete(FilePath);
                Thread.Sleep(1000);
                File.Move(destFileName, FilePath);
            }
            catch
            {
            }
        }

        #region flvToMp4 格式转换

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FlvToMp4(string FlvFilePath)
        {
            try
            {
                // The output name appends ".mp4", so "a.flv" becomes "a.flv.mp4". The source is
                // deleted afterwards, when the conversion succeeded.
                string destFileName = FlvFilePath + ".mp4";
                Process process = new Process();
                // A randomly named copy of ffmpeg runs this conversion, as in GetAudio, and is
                // deleted once it has exited.
                string ffmpegCopyPath = PubliConfig.TempDir + "\\" + "flvToMp4" + new Random().NextDouble().ToString() + ".exe";
                File.Copy(PubliConfig.FFMPEGFilePath,ffmpegCopyPath);
                Thread.Sleep(1000);
                process.StartInfo.FileName = ffmpegCopyPath;
                process.StartInfo.Arguments = string.Format("-i \"{0}\" -codec copy \"{1}\"", FlvFilePath, destFileName);
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // Waits with no timeout for the conversion to end.
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Close();
                Thread.Sleep(2000);
                try
                {
                    File.Delete(ffmpegCopyPath);
                }
                catch { }
                if (exitCode == 0 && File.Exists(destFileName)) File.Delete(FlvFilePath);
            }
            catch
            {
            }
        }
        #endregion
        /// <summary>
        /// 通过进程名称结束进程
        /// </summary>
        /// <param name="name">进程名称</param>
        /// <returns>操作结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Kill(string name)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(name);
                foreach ( Process process in processes)
                {
                    process.Kill();
                }
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
