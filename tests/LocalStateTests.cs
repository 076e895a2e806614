using System.IO;
using System.Linq;
using Common;
using Mode;
using Xunit;

namespace Tests
{
    public class LocalStateTests
    {
        [Fact]
        public void History_IsSavedAndReadBackAfterRestart()
        {
            History.DeleteAllHistory();
            History.AddHistory(1, "video", "one");
            History.AddHistory(2, "video", "two");
            History.AddHistory(1, "video", "one again");

            Assert.Equal("video_1,video_2|one again,two", Restarted.Run(r => r.HistoryList()));
            History.DeleteAllHistory();
            Assert.Equal("|", Restarted.Run(r => r.HistoryList()));
        }

        static JJ_DownInfo Task(int cid, bool is1080P = false)
        {
            return new JJ_DownInfo() { Pinfo = new BilibiliPInfo() { Av = 1, Cid = cid, P = 1, Name = "n", PName = "p" }, is1080P = is1080P };
        }

        [Fact]
        public void DownList_SetReplacesByPinfo_DelRemoves_AndIsReadBack()
        {
            File.Delete(PubliConfig.DownInfoPath);
            DownListInfo.Start = false;
            DownListInfo.Set(Task(7));
            Assert.False(File.Exists(PubliConfig.DownInfoPath));

            DownListInfo.Start = true;
            DownListInfo.Set(Task(7));
            DownListInfo.Set(Task(8));
            DownListInfo.Set(Task(7, true));
            DownListInfo.Del(Task(8));

            Assert.Equal(new[] { 7 }, DownListInfo.downListInfo.Select(d => d.Pinfo.Cid));
            string saved = Restarted.Run(r => r.DownList());
            var read = JsonToDictionary.JSONToObject<System.Collections.Generic.List<JJ_DownInfo>>(saved);
            Assert.Single(read);
            Assert.True(read[0].is1080P);
            DownListInfo.Del(Task(7));
        }

        [Fact]
        public void Cookie_RoundTripsEncrypted_AndNewUserReadsItBack()
        {
            Assert.Equal("SESSDATA=abc;bili_jct=1", Aes.Decrypt_AES(Aes.Encrypt_AES("SESSDATA=abc;bili_jct=1")));
            Assert.Equal("", Aes.Decrypt_AES("not base64 at all!"));
            Assert.Equal("", Aes.Decrypt_AES(Aes.Encrypt_AES("x").Substring(4)));

            PubliConfig.BilibiliCookie = "SESSDATA=abc;";
            Assert.DoesNotContain("abc", File.ReadAllText(PubliConfig.BilibiliCookieFilePath));
            Assert.Equal("True|SESSDATA=abc;", Restarted.Run(r => r.Cookie()));
            PubliConfig.BilibiliCookie = "";
        }
    }
}
