/*
 * Tests video lookup, download-address parsing, the multi-threaded downloader, the audio address
 * and click reporting through the Bilibili, MulitThreadDownload and Mp3Service calls, and reads
 * the expected answers from Standin. Tests that change the piece length, speed limit, helper flag
 * or error limit put the old values back in finally blocks, so later tests do not inherit them.
 * The Download helper starts a download, waits for it to end and compares the saved file byte for
 * byte. The stop test uses that helper to fetch the same part afresh once the stopped download has
 * been checked.
 */
using System.IO;
using System.Linq;
using Common;
using Dal;
using Mode;
using Xunit;

namespace Tests
{
    /// <summary>Video info, download addresses, multi-thread download, audio address and clicks.</summary>
    public class VideoTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Standin.Use() runs before each one.
        /// </summary>
        public VideoTests() { Standin.Use(); }

        [Fact]
        public void VideoInfo_FromTheApi_HasItsPartsAndUploader()
        {
            BilibiliVideo v = Bilibili.GetVideoInfo(10001);
            Assert.Equal("四川省的测试视频", v.Title);
            Assert.Equal("上传者", v.Up);
            Assert.Equal("音乐", v.Sort);
            Assert.EndsWith("face1002.png", v.UpImage);
            // The parts must come back in list order, with their cids, names and P numbers lined
            // up index by index.
            Assert.Equal(new[] { 20001, 20002 }, v.DownLoadData.Select(p => p.Cid));
            Assert.Equal(new[] { "Part1", "Part2" }, v.DownLoadData.Select(p => p.PName));
            Assert.Equal(new[] { 1d, 2d }, v.DownLoadData.Select(p => p.P));
        }

        [Fact]
        public void VideoInfo_FallsBackToThePage_WhenTheApiHoldsAnErrorKey()
        {
            // For video 10002 the API answer holds an error key, so the title, description,
            // uploader and single part must all be read from the page instead.
            BilibiliVideo v = Bilibili.GetVideoInfo(10002);
            Assert.Equal("只有网页的视频", v.Title);
            Assert.Equal("接口出错时从网页读取", v.Description);
            Assert.Equal("上传者", v.Up);
            Assert.EndsWith("face1002.png", v.UpImage);
            Assert.Equal(20003, v.DownLoadData.Single().Cid); // from the page that its part's link leads to
            Assert.Equal("1:Only", v.DownLoadData.Single().PName);
        }

        [Fact]
        public void VideoInfo_NeedingSignIn_ReadSignedIn_OrSaysSignedOut()
        {
            AccountTests.SignIn();
            BilibiliVideo v = Bilibili.GetVideoInfo(10003);
            Assert.Equal("会员才能看的视频", v.Title);
            Assert.Equal(20004, v.DownLoadData.Single().Cid);

            // With the cookie cleared, the same video reads as signed out: the title becomes the
            // signed-out message and no parts are listed.
            PubliConfig.BilibiliCookie = "";
            v = Bilibili.GetVideoInfo(10003);
            Assert.Equal("账户未登陆", v.Title);
            Assert.Empty(v.DownLoadData);
        }

        [Theory]
        [InlineData(20001, "normal")]
        [InlineData(20004, "bigVip")]
        [InlineData(20005, "bangumi")]
        [InlineData(20006, "movie")]
        public void DownInfo_GivesTheDurls_AndRemembersTheParseType(int cid, string parseType)
        {
            bilibiliDownInfo info = Bilibili.GetDownInfo(cid);
            DownInfoDurl durl = info.Durls.Single();
            Assert.Equal(1, durl.Order);
            Assert.Equal(2000, durl.Length);
            Assert.Equal(Standin.Media(cid + ".mp4").Length, durl.Size);
            // The order of the URLs matters: the host named "gone" comes first, followed by cdn
            // and cdn2.
            Assert.Equal(new[] { "gone", "cdn", "cdn2" }.Select(h => "http://" + h + ".standin.example/" + cid + ".mp4"), durl.Urls);
            // GetDownInfo records the parse type for each cid in PublicVar.ParseType, and the type
            // can differ between cids, as the four cases show.
            Assert.Equal(parseType, PublicVar.ParseType[cid]);
            // A second call must still give exactly one durl, so repeated calls for the same cid
            // do not add entries.
            Assert.Single(Bilibili.GetDownInfo(cid).Durls);
        }

        [Fact]
        public void DownInfo_ForARegion_AsksTheHelper()
        {
            BilibiliPInfo pinfo = new BilibiliPInfo() { Av = 10004, Cid = 20005, Provinces = "SiChuanSheng" };
            // Without the helper client, a part limited to a region gives no durls. Once
            // UseHelpClient is set, the socket client must be connected and the same request
            // returns the clip.
            Assert.Empty(Bilibili.GetDownInfo(pinfo).Durls);
            PubliConfig.UseHelpClient = true;
            try
            {
                Assert.True(SocketClient.IsConnect);
                Assert.Equal(Standin.Media("20005.mp4").Length, Bilibili.GetDownInfo(pinfo).Durls.Single().Size);
            }
            finally { PubliConfig.UseHelpClient = false; }
        }

        [Fact]
        public void DownInfo_OfAnUnknownCid_IsEmpty()
        {
            Assert.Empty(Bilibili.GetDownInfo(999).Durls);
        }

        /// <summary>
        /// Deleting any earlier file first means the byte comparison cannot pass on data left from
        /// an older run. A failed download fails the assertion and reports its errorMsg.
        /// </summary>
        static MulitThreadDownload Download(int av, int cid, string name)
        {
            string savePath = Path.Combine(PubliConfig.DownloadDir, name);
            File.Delete(savePath);
            MulitThreadDownload d = new MulitThreadDownload(savePath, new JJ_DownInfo() { Pinfo = new BilibiliPInfo() { Av = av, Cid = cid, P = 1 } });
            d.Start();
            Standin.WaitFor(() => d.isComplete || d.isError);
            Assert.True(d.isComplete, d.errorMsg);
            Assert.Equal(100, d.progress);
            Assert.Equal(Standin.Media(cid + ".mp4"), File.ReadAllBytes(savePath));
            return d;
        }

        [Fact]
        public void MulitThreadDownload_SavesTheClipByteForByte()
        {
            // The old piece length is kept so that the finally block can restore it.
            double pieces = PubliConfig.DLength;
            PubliConfig.DLength = 0.01; // pieces of about 10 KB
            try { Download(10001, 20002, "j3.mp4"); }
            finally { PubliConfig.DLength = pieces; }
        }

        [Fact]
        public void MulitThreadDownload_UnderTheGlobalSpeedLimit_StillFinishes()
        {
            PubliConfig.NewMaxSpeed = 0.01f; // 10 KB a second
            try { Download(10001, 20001, "j3-limited.mp4"); }
            finally { PubliConfig.NewMaxSpeed = 0; }
        }

        [Fact]
        public void MulitThreadDownload_Stop_EndsItUnfinished()
        {
            PubliConfig.NewMaxSpeed = 0.001f; // about one 10 KB read a second
            try
            {
                string savePath = Path.Combine(PubliConfig.DownloadDir, "j3-stopped.mp4");
                File.Delete(savePath);
                MulitThreadDownload d = new MulitThreadDownload(savePath, new JJ_DownInfo() { Pinfo = new BilibiliPInfo() { Av = 10002, Cid = 20003, P = 1 } });
                d.Start();
                // Stopping only after progress passes 50 makes sure the stop lands partway through
                // the download.
                Standin.WaitFor(() => d.progress > 50, 20); // both halves under way
                d.Stop();
                float stoppedAt = d.progress;
                // The pause gives the worker threads time to notice the stop. After it, progress
                // must not have moved and no file may exist at the save path.
                System.Threading.Thread.Sleep(3000);
                Assert.True(d.isExit);
                Assert.False(d.isComplete);
                Assert.InRange(d.progress, 1, 99);
                Assert.Equal(stoppedAt, d.progress);
                Assert.False(File.Exists(savePath));
            }
            finally { PubliConfig.NewMaxSpeed = 0; }
            Download(10002, 20003, "j3-stopped.mp4"); // the same part anew
        }

        [Fact]
        public void MulitThreadDownload_APieceThatFails_PausesAndLogsIt()
        {
            // The clip is read into memory first so that the finally block can write the file back
            // after it has been cut short.
            string media = Path.Combine(Path.GetTempPath(), "standin-media", "20006.mp4"), log = PubliConfig.LogDir + "\\j3-failed.mp4.log";
            byte[] clip = File.ReadAllBytes(media);
            PubliConfig.NewMaxSpeed = 0.001f;
            // With an error limit of 1, a single failed piece is enough to pause the download.
            PubliConfig.MaxDownloadErrorNum = 1;
            File.Delete(log);
            try
            {
                MulitThreadDownload d = new MulitThreadDownload(Path.Combine(PubliConfig.DownloadDir, "j3-failed.mp4"), new JJ_DownInfo() { Pinfo = new BilibiliPInfo() { Av = 10005, Cid = 20006, P = 1 } });
                d.Start();
                Standin.WaitFor(() => d.progress > 0, 20);
                File.WriteAllBytes(media, clip.Take(100).ToArray()); // the CDN now holds less than the rest
                // The download should end up paused with its error flag set. The log file is named
                // after the save file plus ".log" and sits in LogDir.
                Standin.WaitFor(() => d.isPause, 60);
                Assert.True(d.isPause);
                Assert.True(d.isError);
                Assert.Contains("线程下载失败", File.ReadAllText(log));
            }
            finally
            {
                File.WriteAllBytes(media, clip);
                PubliConfig.NewMaxSpeed = 0;
                PubliConfig.MaxDownloadErrorNum = 30;
            }
        }

        [Fact]
        public void Mp3Url_GivesTheSitesAnswer()
        {
            ReturnData known = Mp3Service.GetMp3Url(20001);
            Assert.Equal(0, known.Code);
            Assert.Equal("success", known.Msg);
            Assert.Equal("http://cdn.standin.example/20001.m4a", known.Data);
            // For an unknown cid the code is -404 and the data is empty.
            ReturnData unknown = Mp3Service.GetMp3Url(999);
            Assert.Equal(-404, unknown.Code);
            Assert.Equal("", unknown.Data);
        }

        [Fact]
        public void AnalysisClick_SendsOneClickPerCidAndType()
        {
            // Five type-2 clicks and one type-3 click are sent for the same cid, and each pair is
            // expected to be counted once.
            for (int i = 0; i < 5; i++) Mp3Service.analysisClick(20003, 2);
            Mp3Service.analysisClick(20003, 3);
            // The test waits for the type-3 click and then half a second more, so any late type-2
            // sends would be counted before the checks.
            Standin.WaitFor(() => Standin.Ask("clicks?key=20003/3") == "1", 20);
            System.Threading.Thread.Sleep(500);
            Assert.Equal("1", Standin.Ask("clicks?key=20003/2"));
            Assert.Equal("1", Standin.Ask("clicks?key=20003/3"));
        }
    }
}
