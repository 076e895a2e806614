/*
 * Drives the account calls against the Standin helper: password and QR sign-in, the user record,
 * and the calls that read the saved cookie, such as download quality, favourite folders, uploader
 * videos and the live heartbeat. The constructor runs Standin's static setup before any library
 * call. Dispose resets PublicVar.UserInfo so that one test's signed-in user does not carry into
 * the next. SignIn is shared with Restarted, which calls it again in a fresh application domain.
 */
using System.Drawing;
using System.Linq;
using System.Net;
using Common;
using Dal;
using Dal.bi;
using Mode;
using Xunit;

namespace Tests
{
    /// <summary>Password sign-in, QR sign-in, account, favourites, uploader's videos, live.</summary>
    public class AccountTests : System.IDisposable
    {
        public AccountTests() { Standin.Use(); }

        public void Dispose() { PublicVar.UserInfo = new BilibiliUserInfo() { UName = "" }; }

        /// <summary>Signs in as the catalogue's user "tester" (mid 1001) through the captcha and password.</summary>
        internal static string SignIn(string password = "pass-1001")
        {
            // The captcha image is fetched before the helper is asked for the captcha text, the
            // same order the password test keeps.
            Login.GetVerCodeImage();
            return Login.LoginBilibili("tester", password, Standin.Ask("captcha"));
        }

        [Fact]
        public void PasswordSignIn_KeepsTheCookie_OrGivesTheSitesMessage()
        {
            Bitmap captcha = Login.GetVerCodeImage();
            Assert.Equal(100, captcha.Width);
            Assert.Equal("验证码错误", Login.LoginBilibili("tester", "pass-1001", "wrong"));
            Assert.Equal("用户名或密码错误", Login.LoginBilibili("tester", "wrong", Standin.Ask("captcha")));

            // Clearing the cookie first means the SESSDATA check below proves that Bilibili.Login
            // wrote it. An empty return string means success, unlike the messages LoginBilibili
            // returns above.
            PubliConfig.BilibiliCookie = "";
            Assert.Equal("", Bilibili.Login("tester", "pass-1001", Standin.Ask("captcha")));
            Assert.Contains("SESSDATA=", PubliConfig.BilibiliCookie);
            // The cookie file holds the AES-encrypted form, and decrypting it must give back
            // exactly the in-memory cookie.
            Assert.Equal(PubliConfig.BilibiliCookie, Aes.Decrypt_AES(System.IO.File.ReadAllText(PubliConfig.BilibiliCookieFilePath)));
            // Restarted signs in again in a fresh domain, so no state from this domain is carried
            // over. The cookie is split on ';', and one part must be exactly DedeUserID=1001, the
            // catalogue user's mid.
            Assert.Contains("DedeUserID=1001", Restarted.Run(r => r.SignIn()).Split(';'));
        }

        [Fact]
        public void QrSignIn_WaitsUntilTheUrlIsOpened()
        {
            PubliConfig.BilibiliCookie = "";
            Bitmap qr = Login.GetQrImage();
            string url = new ZXing.BarcodeReader().Decode(qr).Text;
            Assert.StartsWith("http://passport.bilibili.com/qrcode/h5/login?oauthKey=", url);
            // Until the URL is requested the poll reports waiting. Requesting it counts as the
            // phone's confirmation, after which the poll returns JSON with code 0 and the cookie
            // is set.
            Assert.Equal("waiting", Login.GetLoginInfoHeart());

            new WebClient().DownloadString(url); // the phone's scan
            Assert.Contains("\"code\":0", Login.GetLoginInfoHeart());
            Assert.Contains("SESSDATA=", PubliConfig.BilibiliCookie);
            Assert.Equal("测试用户", new User().GetUserInfo().UName);
        }

        [Fact]
        public void UserInfo_OfTheSavedSignIn_OrSignedOut()
        {
            SignIn();
            User user = new User();
            Assert.True(user.IsLogin);
            BilibiliUserInfo info = user.GetUserInfo();
            Assert.Equal(1001, info.Mid);
            Assert.Equal("测试用户", info.UName);
            Assert.Equal(4, info.Level_Info_Current_Level);
            Assert.Equal(1, info.VipStatus);

            PubliConfig.BilibiliCookie = "";
            // With the cookie cleared, a new User reports the signed-out name instead of the
            // account's.
            Assert.Equal("未登录", new User().GetUserInfo().UName);
        }

        [Fact]
        public void SignedInAccount_ReachesTheCallsThatReadIt()
        {
            // Signed out, the helper records quality 64 for cid 20001. After signing in and
            // loading the user info it records 80, which shows that GetDownInfo sends the account.
            Assert.Equal("64", Quality(20001));
            SignIn();
            new User().GetUserInfo();
            Assert.Equal("80", Quality(20001));

            // -1 asks for the signed-in user's own folders. Entry "-1" carries that user's mid,
            // and "2" is a folder.
            var folders = Bilibili.GetFolderList(-1);
            Assert.Equal("1001", folders["-1"]["Mid"]);
            Assert.Equal("默认收藏夹", folders["2"]["name"]);
            Assert.Equal("10003", Bilibili.GetUpVideoList(-1).Values.Single()["id"]);

            // Live runs in the background, so the helper is polled for up to 30 seconds until a
            // heart record appears. The records must then hold both sign and heart entries.
            new Live().Start();
            Standin.WaitFor(() => Standin.Ask("live?mid=1001").Contains("heart"), 30);
            string records = Standin.Ask("live?mid=1001");
            Assert.Contains("sign ", records);
            Assert.Contains("heart ", records);
        }

        /// <summary>
        /// Triggers a download-info request for cid and returns the quality the helper recorded for
        /// that cid.
        /// </summary>
        static string Quality(int cid)
        {
            Bilibili.GetDownInfo(cid, false);
            return Standin.Ask("quality?cid=" + cid);
        }

        [Fact]
        public void Favourites_FoldersAndTheirVideos()
        {
            var folders = Bilibili.GetFolderList(1001);
            Assert.Equal("音乐", folders["1"]["name"]);

            // Folder "2" lists three videos in order. Passing true narrows them to 10002 only, and
            // an unknown folder "3" gives null.
            var videos = Bilibili.GetFolderVideo(folders, "2");
            Assert.Equal(new[] { "10001", "10002", "10003" }, videos.Values.Select(v => v["id"]));
            Assert.Equal("上传者", videos["1"]["name"]);
            Assert.Equal(new[] { "10002" }, Bilibili.GetFolderVideo(folders, "2", true).Values.Select(v => v["id"]));
            Assert.Null(Bilibili.GetFolderVideo(folders, "3"));
        }

        [Fact]
        public void UpVideos_OfTheUploader()
        {
            var videos = Bilibili.GetUpVideoList(1002);
            Assert.Equal(new[] { "10005", "10004", "10002", "10001" }, videos.Values.Select(v => v["id"]));
        }
    }
}
