/*
 * Runs the Dal and Common layers end to end in a fixed order, setting PubliConfig before any
 * request. The exit code is 0 only when the download completed; a video without parts or a failed
 * download gives 1.
 */
using System;
using System.IO;
using System.Threading;
using Common;
using Dal;
using Mode;

namespace Example
{
    /// <summary>
    /// Restores the saved sign-in, prints a video's title and parts, resolves the first part's
    /// download addresses, downloads it into PubliConfig.DownloadDir and adds it to the history.
    /// Usage: mono Example.exe AV
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // args[0] is required: a missing argument, or one that is not an int, throws before
            // anything else runs.
            int av = int.Parse(args[0]);
            PubliConfig.HttpProt = "http"; // the stand-in speaks plain HTTP
            string helperPort = Environment.GetEnvironmentVariable("HELPER_PORT");
            // When HELPER_PORT is set, it moves SocketClient's helper to another port; when unset,
            // PubliConfig keeps its own value.
            if (helperPort != null) PubliConfig.SocketPort = int.Parse(helperPort);

            Dal.bi.User user = new Dal.bi.User();
            Console.WriteLine(user.IsLogin ? "signed in" : "signed out");

            BilibiliVideo video = Bilibili.GetVideoInfo(av);
            Console.WriteLine("av{0}: {1} (up: {2}, sort: {3})", video.Av, video.Title, video.Up, video.Sort);
            foreach (BilibiliPInfo part in video.DownLoadData)
                Console.WriteLine("  P{0} {1} cid={2}", part.P, part.PName, part.Cid);
            if (video.DownLoadData.Count == 0) return 1;

            BilibiliPInfo first = video.DownLoadData[0];
            bilibiliDownInfo info = Bilibili.GetDownInfo(first);
            foreach (DownInfoDurl durl in info.Durls)
                Console.WriteLine("  durl {0}: {1} bytes, {2} ms, {3}", durl.Order, durl.Size, durl.Length, string.Join(" ", durl.Urls));

            // P is a double, so av 100, part 1 is saved as "100-1.mp4".
            string savePath = Path.Combine(PubliConfig.DownloadDir, string.Format("{0}-{1}.mp4", first.Av, first.P));
            MulitThreadDownload download = new MulitThreadDownload(savePath, new JJ_DownInfo() { Pinfo = first });
            download.Start();
            // Polls every 500 ms; the loop ends only when the download sets isComplete or isError,
            // and progress is printed rounded to a whole percent.
            while (!download.isComplete && !download.isError)
            {
                Console.WriteLine("  progress {0:0}%", download.progress);
                Thread.Sleep(500);
            }
            Console.WriteLine(download.isComplete ? string.Format("  progress {0:0}%, saved {1} ({2} bytes)", download.progress, savePath, download.fileSize) : "failed: " + download.errorMsg);

            // The history entry is added whether or not the download succeeded.
            History.AddHistory(av, "video", video.Title);
            Console.WriteLine("history: " + string.Join(", ", PublicVar.histroyList));
            // Lets PublicVar's reset thread leave its loop before the process exits.
            PublicVar.IsExit = true;
            return download.isComplete ? 0 : 1;
        }
    }
}
