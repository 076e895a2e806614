/*
 * Checks the static helpers in NewC one behaviour at a time: string slicing and decoding, hashing
 * and encryption round trips, file-name and path building, size and time formatting, file-system
 * and process helpers, registry writes, and remote file reads through the Standin helper. Each
 * test calls a helper with fixed inputs and compares against fixed expected values, so the cases
 * also record each method's edge rules.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Common;
using Microsoft.Win32;
using Mode;
using Xunit;

namespace Tests
{
    /// <summary>The NewC utilities.</summary>
    public class NewCTests
    {
        public NewCTests() { Standin.Use(); }

        [Fact]
        public void GetString_TakesTheTextBetweenTheMarkers()
        {
            // With the flag true the markers are kept. An empty start marker means from the
            // beginning, an empty end marker means to the end, and missing markers give an empty
            // string.
            Assert.Equal("x", NewC.GetString("a[x]b", "[", "]"));
            Assert.Equal("[x]", NewC.GetString("a[x]b", "[", "]", true));
            Assert.Equal("abc", NewC.GetString("abc;def", "", ";"));
            Assert.Equal("123", NewC.GetString("k:123", "k:", ""));
            Assert.Equal("abc", NewC.GetString("{\"hash\":\"abc\",\"key\":1}", "\"hash\":\"", "\""));
            Assert.Equal("", NewC.GetString("abc", "[", "]"));
            Assert.Equal("1:中文%", NewC.ToGB2312("1:%u4E2D%u6587%%26"));
        }

        [Fact]
        public void TimeStamps_Md5_AndDes_RoundTrip()
        {
            DateTime t = new DateTime(2020, 1, 2, 3, 4, 5);
            // ConvertDateTimeInt and GetTime undo each other for a time with whole seconds.
            Assert.Equal(t, NewC.GetTime(NewC.ConvertDateTimeInt(t).ToString()));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", NewC.Get_MD5("abc"));
            // With true, Get_MD5 returns the 16 characters starting at index 8 of the 32-character
            // digest above.
            Assert.Equal("3CD24FB0D6963F7D", NewC.Get_MD5("abc", true));
            Assert.Equal("秘密 text", NewC.Decrypt(NewC.Encrypt("秘密 text")));
            // Decrypt gives an empty string for input that is not valid cipher text.
            Assert.Equal("", NewC.Decrypt("not a cipher text"));
        }

        [Fact]
        public void FileNames_AndPaths_FollowTheRules()
        {
            // FormatFileName drops characters that are not allowed in file names, here < > : ? *
            // and /.
            Assert.Equal("abcde", NewC.FormatFileName("a<b>:c?*d/e"));
            // When the title already contains the part name, the result is P, then 、 then the
            // title. An empty title gives just the part name, and otherwise the result is
            // title-part.
            Assert.Equal("1、Title Part", NewC.GetFileName(1, "Title Part", "Part"));
            Assert.Equal("Part", NewC.GetFileName(1, "", "Part"));
            Assert.Equal("Title-Part", NewC.GetFileName(1, "Title", "Part"));
            Assert.Equal("Title-Part", NewC.GetFileName(new BilibiliPInfo() { P = 1, Name = "Title", PName = "Part" }));
            // The download path nests a folder named for the file and another for the av number,
            // and names the file av-P: 10-2.mp4. The temp path is joined with no separator, so
            // TempDir must already end with one.
            Assert.Equal(PubliConfig.DownloadDir + "\\Title-Part\\10\\10-2.mp4", NewC.GetFilePath(2, "Title", "Part", 10, "mp4"));
            Assert.Equal(PubliConfig.TempDir + "10-2-30.sflv", NewC.GetTempFilePath(new BilibiliPInfo() { Av = 10, P = 2, Cid = 30 }));
        }

        [Fact]
        public void Sizes_AndTimes_AreFormatted()
        {
            // FormatSize drops trailing zeros (1.5 KB, 2 MB). FormatFileSize keeps two decimals,
            // writes small values in Bytes, and throws on a negative size.
            Assert.Equal("1.5 KB", NewC.FormatSize(1536));
            Assert.Equal("2 MB", NewC.FormatSize(2 * 1024 * 1024));
            Assert.Equal("1.50 KB", NewC.FormatFileSize(1536));
            Assert.Equal("12 Bytes", NewC.FormatFileSize(12));
            Assert.Throws<ArgumentOutOfRangeException>(() => NewC.FormatFileSize(-1));
            // Leading hour and minute fields are left out: 3725 gives 01:02:05, 65 gives 01:05,
            // and 5 gives 05.
            Assert.Equal("01:02:05", NewC.FormatSecondToHHmmss(3725));
            Assert.Equal("01:05", NewC.FormatSecondToHHmmss(65));
            Assert.Equal("05", NewC.FormatSecondToHHmmss(5));
        }

        [Fact]
        public void Files_Directories_AndProvinces()
        {
            string dir = Path.Combine(Path.GetTempPath(), "newc-" + Guid.NewGuid().ToString("N"), "a", "b");
            NewC.CheckDownloadDir(Path.Combine(dir, "f.txt"));
            Assert.True(Directory.Exists(dir));
            File.WriteAllText(Path.Combine(dir, "f.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "..", "g.txt"), "12345");
            // GetDirLength counts subfolders too: g.txt (5 bytes) in a plus f.txt (3 bytes) in a/b
            // gives 8. A missing folder gives 0.
            Assert.Equal(8, NewC.GetDirLength(Path.Combine(dir, "..")));
            Assert.Equal(0, NewC.GetDirLength(Path.Combine(dir, "missing")));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", NewC.GetMD5HashFromFile(Path.Combine(dir, "f.txt")));
            // The file hash is lowercase, unlike Get_MD5, and a missing file gives an empty
            // string.
            Assert.Equal("", NewC.GetMD5HashFromFile(Path.Combine(dir, "missing.txt")));

            Assert.Equal("ZiZhiQu", NewC.GetProvinces("新疆维吾尔自治区"));
            Assert.Equal("BeiJingShi", NewC.GetProvinces("北京市"));
            Assert.Equal("TeBieXingZhengQu", NewC.GetProvinces("香港特别行政区"));
            Assert.Equal("", NewC.GetProvinces("上海"));
        }

        [Fact]
        public void KillProcess_EndsTheProcessesOfThatName()
        {
            // A copy of sleep under a random name gives a process whose name matches only this
            // test's process.
            string name = "k" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string exe = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", exe, true);
            Process p = Process.Start(exe, "60");
            NewC.KillProcess(name);
            Assert.True(p.WaitForExit(10000));
            File.Delete(exe);
        }

        [Fact]
        public void Registry_ProtocolAndBrowserVersion()
        {
            // RegProtocol registers an open command carrying the -runprotocol argument under the
            // class root.
            Assert.True(NewC.RegProtocol());
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"Bilibilitoolbox\shell\open\command"))
                Assert.Contains("-runprotocol", (string)command.GetValue(""));

            string path = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // The emulation key is created first so that setIEVer has a key to write into. It
            // stores 9999 under the process name plus .exe.
            Registry.CurrentUser.CreateSubKey(path).Close();
            NewC.setIEVer();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                Assert.Equal(9999, key.GetValue(Process.GetCurrentProcess().ProcessName + ".exe"));
        }

        [Fact]
        public void RemoteFiles_LengthRedirectAndImages()
        {
            // GetFileLength returns the remote length in bytes, or 0 when the file is missing.
            // Get302Url returns the redirect target without following it.
            Assert.Equal(Standin.Media("20001.mp4").Length, NewC.GetFileLength("http://cdn.standin.example/20001.mp4"));
            Assert.Equal(0, NewC.GetFileLength("http://cdn.standin.example/missing.mp4"));
            Assert.Equal("http://api.bilibili.com/view?aid=10001", NewC.Get302Url("http://api.bilibili.com/archive_stat/stat?aid=10001"));

            Bitmap cover = NewC.GetBytesImage("http://cdn.standin.example/cover10001.png");
            Assert.Equal(new Size(64, 48), cover.Size);
            // An unreachable image gives a 1 by 1 bitmap instead of an error.
            Assert.Equal(new Size(1, 1), NewC.GetBytesImage("http://localhost:1/no-answer.png").Size);
            // With true, the image is cut to a shape: the corner pixel is transparent and the
            // centre pixel is not.
            Bitmap face = NewC.GetBytesImage("http://cdn.standin.example/face1001.png", true);
            Assert.Equal(0, face.GetPixel(0, 0).A);
            Assert.NotEqual(0, face.GetPixel(32, 24).A);
            // GetFileImage saves the image locally and returns a path that Image.FromFile can open
            // at full size.
            using (Image saved = Image.FromFile(NewC.GetFileImage("http://cdn.standin.example/face1001.png")))
                Assert.Equal(new Size(64, 48), saved.Size);
        }
    }
}
