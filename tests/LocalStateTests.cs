/*
 * Checks state the program keeps on disk or in static fields: viewing history, language tables,
 * the desktop shortcut, working folders and logs, the saved download list and the encrypted
 * cookie. Several tests write through the library in this domain and read back through Restarted,
 * so what they check is what survives a restart. The tests share the history, language,
 * download-list and cookie files and clear them again at the end.
 */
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

            // Re-adding key video_1 moves it to the front and replaces its title, so the keys read
            // video_1,video_2 and the titles read one again,two. An emptied history reads back as
            // the bare separator.
            Assert.Equal("video_1,video_2|one again,two", Restarted.Run(r => r.HistoryList()));
            History.DeleteAllHistory();
            Assert.Equal("|", Restarted.Run(r => r.HistoryList()));
        }

        [Fact]
        public void History_KeepsTheNewestFirst_AKeyOnce_AtMost100()
        {
            History.DeleteAllHistory();
            // 105 entries exceed the cap of 100, so the oldest five (video_1 to video_5) drop off.
            // Re-adding 50 moves it ahead of 105 without duplicating it and leaves video_6 last.
            for (int av = 1; av <= 105; av++) History.AddHistory(av, "video", "v" + av);
            History.AddHistory(50, "video", "again");
            Assert.Equal(100, PublicVar.histroyList.Count);
            Assert.Equal(100, PublicVar.histroy.Count);
            Assert.Equal("video_50", PublicVar.histroyList[0]);
            Assert.Equal("video_105", PublicVar.histroyList[1]);
            Assert.Single(PublicVar.histroyList, "video_50");
            Assert.DoesNotContain("video_5", PublicVar.histroyList);
            Assert.Equal("video_6", PublicVar.histroyList.Last());

            // DeleteHistory removes the key from both the ordered list and the dictionary.
            History.DeleteHistory("video_105");
            Assert.DoesNotContain("video_105", PublicVar.histroyList);
            Assert.False(PublicVar.histroy.ContainsKey("video_105"));
            History.DeleteAllHistory();
        }

        [Fact]
        public void Language_ChosenTable_FallsBackToTheDefault_AndTxtFilesOverride()
        {
            Directory.CreateDirectory(PubliConfig.LanguageDir);
            File.WriteAllText(PubliConfig.LanguageDir + @"\ja_jp.txt", "{\"Homepage\":\"ホーム\"}");
            File.WriteAllText(PubliConfig.LanguageSaveFile, "ja_jp");
            // ja_jp.txt supplies only Homepage. Name falls back to the default table, and a key
            // found nowhere gives an empty string.
            Assert.Equal("ホーム|名称|", Restarted.Run(r => r.Messages(new[] { "Homepage", "Name", "no such key" })));
            // After the restarted run, the built-in tables exist as txt files in the language
            // folder, en_us among them.
            Assert.True(File.Exists(PubliConfig.LanguageDir + @"\zh_hk.txt"));
            Assert.Contains("Adres domeny", File.ReadAllText(PubliConfig.LanguageDir + @"\en_us.txt"));

            File.WriteAllText(PubliConfig.LanguageSaveFile, "en_us");
            // With en_us chosen, menu_adres comes from that table, while Homepage falls back to
            // the default. The unknown choice xx_yy has no table, so its lookups use the default.
            Assert.Equal("Adres domeny|主页", Restarted.Run(r => r.Messages(new[] { "menu_adres", "Homepage" })));
            File.WriteAllText(PubliConfig.LanguageSaveFile, "xx_yy");
            Assert.Equal("主页|磁盘容量不足！", Restarted.Run(r => r.Messages(new[] { "Homepage", "磁盘容量不足！" })));
            Directory.Delete(PubliConfig.LanguageDir.Replace('\\', '/'), true);
            File.Delete(PubliConfig.LanguageSaveFile);
        }

        [Fact]
        public void Desktop_ShortcutIsWrittenAndRemoved()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/哔哩哔哩工具箱.lnk";
            new Desktop().CreateShortCut();
            Assert.Contains("TargetPath=" + System.Windows.Forms.Application.ExecutablePath, File.ReadAllText(path));
            new Desktop().RemoveShortCut();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void Settings_GiveWorkingFolders_LogDataOnce_AndTaskLogs()
        {
            foreach (string dir in new[] { PubliConfig.ConfigDir, PubliConfig.LogDir, PubliConfig.TempDir, PubliConfig.DownloadDir, PubliConfig.OrderExeDir })
                Assert.True(Directory.Exists(dir), dir);
            Assert.True(File.Exists(PubliConfig.FFMPEGFilePath) && File.Exists(PubliConfig.CurlPath) && File.Exists(PubliConfig.Danmu2AssFilePath));

            // With ShowLog on, reading LogData returns the pending text once and then empty, so
            // each read drains it.
            PubliConfig.ShowLog = true;
            PubliConfig.LogData = "a line";
            Assert.Equal("a line", PubliConfig.LogData);
            Assert.Equal("", PubliConfig.LogData);
            PubliConfig.ShowLog = false;

            // SetLog(77, 2, 1, ...) writes to 77-1-2.log, so the second and third arguments appear
            // in the file name in the opposite order. The old file is deleted first so the check
            // sees only this entry, which ends with "] : " and the message.
            string log = PubliConfig.LogDir + @"\77-1-2.log";
            File.Delete(log);
            NewC.SetLog(77, 2, 1, "started");
            Assert.EndsWith("] : started", File.ReadAllText(log));
        }

        /// <summary>
        /// Each call makes new objects, so Set and Del below must match tasks by their contents,
        /// not by reference.
        /// </summary>
        static JJ_DownInfo Task(int cid, bool is1080P = false)
        {
            return new JJ_DownInfo() { Pinfo = new BilibiliPInfo() { Av = 1, Cid = cid, P = 1, Name = "n", PName = "p" }, is1080P = is1080P };
        }

        [Fact]
        public void DownList_SetReplacesByPinfo_DelRemoves_AndIsReadBack()
        {
            File.Delete(PubliConfig.DownInfoPath);
            // While Start is false, Set does not save the list, so no file appears.
            DownListInfo.Start = false;
            DownListInfo.Set(Task(7));
            Assert.False(File.Exists(PubliConfig.DownInfoPath));

            DownListInfo.Start = true;
            DownListInfo.Set(Task(7));
            DownListInfo.Set(Task(8));
            // Setting cid 7 again with is1080P replaces the earlier entry instead of adding one.
            // Deleting 8 leaves only 7, and the restarted read shows that entry's new flag.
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
            // Decrypt_AES returns an empty string both for text that is not base64 and for cipher
            // text with its first four characters cut off.
            Assert.Equal("SESSDATA=abc;bili_jct=1", Aes.Decrypt_AES(Aes.Encrypt_AES("SESSDATA=abc;bili_jct=1")));
            Assert.Equal("", Aes.Decrypt_AES("not base64 at all!"));
            Assert.Equal("", Aes.Decrypt_AES(Aes.Encrypt_AES("x").Substring(4)));

            // Setting the property writes the cookie file in encrypted form, so the plain value is
            // absent from it. A fresh domain reads the file back and counts as signed in.
            PubliConfig.BilibiliCookie = "SESSDATA=abc;";
            Assert.DoesNotContain("abc", File.ReadAllText(PubliConfig.BilibiliCookieFilePath));
            Assert.Equal("True|SESSDATA=abc;", Restarted.Run(r => r.Cookie()));
            PubliConfig.BilibiliCookie = "";
        }
    }
}
