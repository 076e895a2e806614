/*
 * Exercises the external-tool wrappers on real files: Curl and NewC downloads from the helper's
 * media host, the blocking Cffmpeg calls, and the background ffmpeg classes that report progress
 * and errors through flags. It also covers the FfmpegIsReady check and danmaku download with its
 * ASS conversion. Test clips are made by running ffmpeg directly, and durations are read back from
 * ffmpeg's own report, so duration checks allow a margin. Each test starts from an emptied work
 * folder. Tests that swap PubliConfig.FFMPEGFilePath restore it in finally, because it is shared
 * static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Common;
using Xunit;

namespace Tests
{
    /// <summary>Curl and plain downloads, ffmpeg work, danmaku, and FfmpegIsReady.</summary>
    public class ToolTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "tool-tests");

        public ToolTests()
        {
            Standin.Use();
            // Deleting and recreating the folder for each test keeps files from an earlier test
            // out of the checks.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
        }

        static string Run(string exe, string arguments)
        {
            // Only standard error is redirected, and it is read to the end before waiting, because
            // ffmpeg writes its report there and a full pipe would block it.
            using (Process p = Process.Start(new ProcessStartInfo(exe, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return err;
            }
        }

        static string Clip(string name, int seconds)
        {
            string path = Path.Combine(Dir, name);
            // Makes a 64x48 test pattern with a sine tone of the given length. -shortest ends the
            // file with the shorter stream.
            Run("ffmpeg", string.Format("-y -f lavfi -i testsrc=size=64x48:rate=10:duration={0} -f lavfi -i sine=duration={0} -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest \"{1}\"", seconds, path));
            return path;
        }

        static double Seconds(string path)
        {
            Match m = Regex.Match(Run("ffmpeg", "-i \"" + path + "\""), @"Duration: (\d+):(\d+):([\d.]+)");
            // Turns ffmpeg's Duration line into seconds, for example 00:00:02.04 gives 2.04. A
            // missing line gives 0. Invariant culture makes the decimal point parse in any locale.
            return m.Success ? TimeSpan.FromHours(int.Parse(m.Groups[1].Value)).TotalSeconds + int.Parse(m.Groups[2].Value) * 60 + double.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }

        [Fact]
        public void Curl_DownloadsAWholeFile()
        {
            string path = Path.Combine(Dir, "whole.mp4");
            Curl.DownFile("http://cdn.standin.example/20001.mp4", path);
            Assert.Equal(Standin.Media("20001.mp4"), File.ReadAllBytes(path));
        }

        [Fact]
        public void Curl_DownloadsARange_AndFetchesAShortPieceAgain()
        {
            byte[] clip = Standin.Media("20001.mp4");
            string tempName;
            // The range 100 to 1099 is inclusive, so the piece holds 1000 bytes from offset 100,
            // in the temp file named through out.
            Assert.True(Curl.DownFile("http://cdn.standin.example/20001.mp4", Path.Combine(Dir, "range"), new long[] { 100, 1099 }, 1, 1, 0, out tempName));
            Assert.Equal(new ArraySegment<byte>(clip, 100, 1000), File.ReadAllBytes(tempName));

            // A curl that writes nothing leaves the piece short: the .NET fallback fetches it.
            Assert.True(Curl.DownFile("http://cdn.standin.example/20001.mp4", Path.Combine(Dir, "short"), new long[] { 0, 499 }, 1, 1, 0, out tempName, "/bin/true"));
            // Bytes 0 to 499 must be the first 500 bytes of the clip, even though the given curl
            // wrote nothing.
            Assert.Equal(new ArraySegment<byte>(clip, 0, 500), File.ReadAllBytes(tempName));
        }

        [Fact]
        public void NewC_DownFile_SavesTheFile()
        {
            string path = Path.Combine(Dir, "plain", "cover.png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A leftover .tmp must not reach the result: the download replaces it and leaves no
            // .tmp behind.
            File.WriteAllText(path + ".tmp", "left by a download that broke off");
            NewC.DownFile("http://cdn.standin.example/cover10001.png", path);
            Assert.Equal(Standin.Media("cover10001.png"), File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".tmp"));
        }

        [Fact]
        public void Cffmpeg_MergesRemuxesAndConverts()
        {
            string a = Clip("a.mp4", 1), b = Clip("b.mp4", 2), merged = Path.Combine(Dir, "merged.mp4");
            // Merging clips of 1 and 2 seconds gives about 3 seconds.
            Assert.True(Cffmpeg.MerGer(new List<string> { a, b }, merged));
            Assert.InRange(Seconds(merged), 2.8, 3.3);

            string ts = Path.Combine(Dir, "a.ts");
            // GetAudio is given the input's length and writes a .ts of about the same duration.
            Assert.True(Cffmpeg.GetAudio(a, ts, new FileInfo(a).Length));
            Assert.InRange(Seconds(ts), 0.8, 1.3);

            long before = new FileInfo(b).Length;
            // FormatMp4 rewrites the file in place through a .tmp that must be gone afterwards,
            // and keeps the duration.
            Cffmpeg.FormatMp4(b);
            Assert.InRange(Seconds(b), 1.8, 2.3);
            Assert.False(File.Exists(b + ".tmp"));

            string flv = Path.Combine(Dir, "c.flv");
            Run("ffmpeg", "-y -i \"" + a + "\" -c copy \"" + flv + "\"");
            // FlvToMp4 writes name.flv.mp4 next to the input and removes the flv.
            Cffmpeg.FlvToMp4(flv);
            Assert.True(File.Exists(flv + ".mp4"));
            Assert.False(File.Exists(flv));
        }

        /// <summary>An ffmpeg that waits a second before it ends, so that the classes read all it printed.</summary>
        static string SlowFfmpeg()
        {
            string slow = Path.Combine(Dir, "slow-ffmpeg");
            // The script passes every argument on to the system ffmpeg and sleeps only after it
            // ends.
            File.WriteAllText(slow, "#!/bin/sh\n/usr/bin/ffmpeg \"$@\"\nsleep 1\n");
            Run("chmod", "+x " + slow);
            return slow;
        }

        static void WaitUntil(Func<bool> complete)
        {
            // WaitFor does not fail by itself, so the final assert turns a timeout into a failure.
            Standin.WaitFor(complete, 60);
            Assert.True(complete());
        }

        [Fact]
        public void FfmpegClasses_ReachComplete()
        {
            string a = Clip("a.mp4", 1), b = Clip("b.mp4", 2);
            // The list form of MergeVideo runs with the normal ffmpeg; the slow copy is swapped in
            // only for the classes after it.
            var list = new Common.ffmpeg.MergeVideo(new List<string> { Clip("l1.mp4", 1), Clip("l2.mp4", 2) }, Path.Combine(Dir, "list.mp4"));
            list.Start();
            WaitUntil(() => list.isExit);
            Assert.InRange(Seconds(Path.Combine(Dir, "list.mp4")), 2.8, 3.3);

            string ffmpeg = PubliConfig.FFMPEGFilePath;
            // The path is a static setting, so it is restored in finally even when an assert
            // fails.
            PubliConfig.FFMPEGFilePath = SlowFfmpeg();
            try { RunTheClasses(a, b); }
            finally { PubliConfig.FFMPEGFilePath = ffmpeg; }
        }

        static void RunTheClasses(string a, string b)
        {
            // A single input gives a remuxed copy of the same one-second length.
            var merge = new Common.ffmpeg.MergeVideo(a, Path.Combine(Dir, "remuxed.mp4"), 1);
            merge.Start();
            WaitUntil(() => merge.isExit);
            Assert.InRange(Seconds(Path.Combine(Dir, "remuxed.mp4")), 0.8, 1.3);

            var format = new Common.ffmpeg.FormatMp4(b);
            format.Start();
            WaitUntil(() => format.isComplete);
            Assert.InRange(Seconds(b), 1.8, 2.3);
            // FormatMp4 is awaited through isComplete rather than isExit. Its progress at the end
            // lies between 50 and 100.
            Assert.InRange(format.progress, 50, 100);

            string flv = Path.Combine(Dir, "d.flv");
            Run("ffmpeg", "-y -i \"" + a + "\" -c copy \"" + flv + "\"");
            var toMp4 = new Common.ffmpeg.FlvToMp4(flv);
            toMp4.Start();
            WaitUntil(() => toMp4.isExit);
            Assert.True(File.Exists(flv + ".mp4"));
            Assert.False(File.Exists(flv));
            Assert.InRange(toMp4.progress, 50, 100);

            string mp3 = Path.Combine(Dir, "a.mp3");
            var audio = new Common.ffmpeg.GenMp3File(a, mp3);
            audio.Start();
            WaitUntil(() => audio.isComplete);
            Assert.False(audio.isError);
            // A finished mp3 reports progress 100 and a progress text that ends in the percentage.
            Assert.Equal(100, audio.progress);
            Assert.EndsWith("秒 (100%)", audio.progressStr);
            Assert.InRange(Seconds(mp3), 0.8, 1.3);
        }

        [Fact]
        public void FfmpegClasses_ReportAnError_WhenFfmpegCannotStart_OrTheMp3IsShort()
        {
            string quiet = Path.Combine(Dir, "quiet.mp4"), ffmpeg = PubliConfig.FFMPEGFilePath;
            // The video lasts 3 seconds and the tone 1; without -shortest the audio stops early,
            // so the mp3 comes out at 1 second.
            Run("ffmpeg", "-y -f lavfi -i testsrc=size=64x48:rate=10:duration=3 -f lavfi -i sine=duration=1 -c:v libx264 -pix_fmt yuv420p -c:a aac \"" + quiet + "\"");
            PubliConfig.FFMPEGFilePath = SlowFfmpeg();
            try
            {
                var shortMp3 = new Common.ffmpeg.GenMp3File(quiet, Path.Combine(Dir, "quiet.mp3"));
                shortMp3.Start();
                WaitUntil(() => shortMp3.isComplete);
                Assert.True(shortMp3.isError);
                // The error text compares source and mp3 durations in whole seconds, 3 and 1 here.
                Assert.Equal("生成的MP3文件不完整: 源文件3秒, MP3文件1秒", shortMp3.errStr);

                // With no file at this path, ffmpeg cannot start. GenMp3File still reaches
                // isComplete, with isError set and a non-empty message.
                PubliConfig.FFMPEGFilePath = Path.Combine(Dir, "missing-ffmpeg");
                var audio = new Common.ffmpeg.GenMp3File(Clip("a.mp4", 1), Path.Combine(Dir, "a.mp3"));
                audio.Start();
                WaitUntil(() => audio.isComplete);
                Assert.True(audio.isError);
                Assert.NotEqual("", audio.errStr);
            }
            finally { PubliConfig.FFMPEGFilePath = ffmpeg; }
        }

        [Fact]
        public void ADamagedInput_IsKept_AndTheFailureReported()
        {
            string broken = Path.Combine(Dir, "broken.flv"), silent = Path.Combine(Dir, "silent.mp4");
            File.WriteAllText(broken, "not a video");
            // A broken input makes MerGer return false, and none of these calls may change or
            // delete the input.
            Assert.False(Cffmpeg.MerGer(new List<string> { broken }, Path.Combine(Dir, "m.mp4"), 0, true));
            Cffmpeg.FormatMp4(broken);
            Cffmpeg.FlvToMp4(broken);
            Assert.Equal("not a video", File.ReadAllText(broken));

            var toMp4 = new Common.ffmpeg.FlvToMp4(broken);
            toMp4.Start();
            // Each class must report both isComplete and isError for the broken file.
            WaitUntil(() => toMp4.isComplete && toMp4.isError);
            var format = new Common.ffmpeg.FormatMp4(broken);
            format.Start();
            WaitUntil(() => format.isComplete && format.isError);
            var merge = new Common.ffmpeg.MergeVideo(new List<string> { broken }, Path.Combine(Dir, "m2.mp4"));
            merge.Start();
            WaitUntil(() => merge.isComplete && merge.isError);
            Assert.Equal("not a video", File.ReadAllText(broken));

            // A video with no audio stream gives a 0-second mp3, reported with the same
            // incomplete-file message.
            Run("ffmpeg", "-y -f lavfi -i testsrc=size=64x48:rate=10:duration=3 -c:v libx264 -pix_fmt yuv420p \"" + silent + "\"");
            string ffmpeg = PubliConfig.FFMPEGFilePath;
            PubliConfig.FFMPEGFilePath = SlowFfmpeg();
            try
            {
                var audio = new Common.ffmpeg.GenMp3File(silent, Path.Combine(Dir, "silent.mp3"));
                audio.Start();
                WaitUntil(() => audio.isComplete);
                Assert.Equal("生成的MP3文件不完整: 源文件3秒, MP3文件0秒", audio.errStr);
            }
            finally { PubliConfig.FFMPEGFilePath = ffmpeg; }
        }

        [Fact]
        public void FfmpegIsReady_OnlyForTheCopyThatTheHostPublishes()
        {
            // The curl binary exists yet fails the check, so FfmpegIsReady checks more than
            // whether the file exists.
            Assert.True(NewC.FfmpegIsReady());
            string ffmpeg = PubliConfig.FFMPEGFilePath;
            PubliConfig.FFMPEGFilePath = PubliConfig.CurlPath;
            try { Assert.False(NewC.FfmpegIsReady()); }
            finally { PubliConfig.FFMPEGFilePath = ffmpeg; }
        }

        [Fact]
        public void Danmaku_IsSavedAndConvertedToAss()
        {
            string xml = Path.Combine(Dir, "20001.xml");
            // DownloadXmlFile saves the danmaku XML and writes an .ass file with the same base
            // name beside it.
            Assert.True(Helper.DownloadXmlFile(xml, 20001));
            Assert.Contains("<d p=\"1.2,5,25,16711680,", File.ReadAllText(xml));
            string[] ass = File.ReadAllLines(Path.ChangeExtension(xml, ".ass"));
            Assert.Contains("[Events]", ass);
            // Three danmaku give three Dialogue lines. The first value of p is the start time: 1.2
            // gives a line from 0:00:01.20 to 0:00:05.20 with \an8. The one at 0.50 runs 8
            // seconds, to 0:00:08.50, with \move.
            Assert.Equal(3, Array.FindAll(ass, l => l.StartsWith("Dialogue:")).Length);
            Assert.Contains(ass, l => l.StartsWith("Dialogue: 2,0:00:01.20,0:00:05.20,") && l.Contains("\\an8") && l.Contains("\\c&H0000FF&") && l.EndsWith("顶部红色"));
            Assert.Contains(ass, l => l.StartsWith("Dialogue: 2,0:00:00.50,0:00:08.50,") && l.Contains("\\move(") && l.EndsWith("第一条弹幕"));

            string unknown = Path.Combine(Dir, "999.xml");
            Assert.True(Helper.DownloadXmlFile(unknown, 999));
            // An unknown cid still returns true, and the file then holds the site's error element
            // with -404.
            Assert.Contains("<error>-404</error>", File.ReadAllText(unknown));
        }
    }
}
