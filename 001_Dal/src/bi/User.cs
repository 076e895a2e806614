/*
 * Restores a saved login and loads the profile for it. The constructor decrypts the cookie file
 * written by Login.SaveCookie into PubliConfig.BilibiliCookie and marks the user logged in when
 * the result is non-empty. GetUserInfo sends that cookie to two account endpoints and merges both
 * JSON replies into one BilibiliUserInfo. It then publishes the login state and the profile
 * through PubliConfig and PublicVar.
 */
using Mode;
using System;
using System.IO;
using System.Collections.Generic;
using Common;

namespace Dal.bi
{
    public class User
    {
        /// <summary>
        /// Set from the cookie file when constructed and updated by GetUserInfo from the server
        /// replies.
        /// </summary>
        public bool IsLogin = false;

        public User()
        {
            IsLogin = false;
            if (File.Exists(PubliConfig.BilibiliCookieFilePath))
            {
                PubliConfig.BilibiliCookie = Aes.Decrypt_AES(File.ReadAllText(PubliConfig.BilibiliCookieFilePath));
                // An empty decrypted cookie counts as logged out; when the file is missing,
                // PubliConfig.BilibiliCookie is left as it was.
                IsLogin = PubliConfig.BilibiliCookie == string.Empty ? false : true;
            }
        }

        /// <summary>
        /// Loops while either reply's code is not "0". ErrorCount is compared before it is
        /// incremented, so the failure that sees 4 returns, giving five attempts in all. Any
        /// exception, from the network or from a missing or mistyped JSON field, returns the
        /// not-logged-in result at once without retrying.
        /// </summary>
        public BilibiliUserInfo GetUserInfo()
        {
            int ErrorCount = 0;
            while (true)
            {
                try
                {
                    // The account reply supplies BCoins, VipType, VipStatus and UserStatus; every
                    // other field comes from the api reply below.
                    string com = NewC.GET_HTTP("http://account.bilibili.com/home/userInfo", PubliConfig.BilibiliCookie, false); //com

                    string room = NewC.GET_HTTP(string.Format("{0}://api.bilibili.com/User/getUserInfo?ts=", PubliConfig.HttpProt), PubliConfig.BilibiliCookie, false); //room

                    Dictionary<string, object> Dictcom = JsonToDictionary.JSONToObject<Dictionary<string, object>>(com);
                    Dictionary<string, object> Dictroom = JsonToDictionary.JSONToObject<Dictionary<string, object>>(room);

                    BilibiliUserInfo User = new BilibiliUserInfo();
                    // Both replies must report code "0"; the nested data, level_info, vip and
                    // nameplate_current objects are then expected, and a missing one throws into
                    // the catch.
                    if (Dictroom["code"].ToString() == "0" && Dictcom["code"].ToString() == "0")
                    {
                        Dictionary<string, object> ret = Dictroom["data"] as Dictionary<string, object>;
                        Dictionary<string, object> Dictretcom = Dictcom["data"] as Dictionary<string, object>;
                        Dictionary<string, object> Level_Info = ret["level_info"] as Dictionary<string, object>;
                        Dictionary<string, object> vip = ret["vip"] as Dictionary<string, object>;
                        Dictionary<string, object> nameplate_current = ret["nameplate_current"] as Dictionary<string, object>;

                        User = new BilibiliUserInfo()
                        {
                            Mid = Convert.ToInt32(ret["mid"]),
                            UName = ret["uname"].ToString(),
                            Face = ret["face"].ToString(),
                            Scores = Convert.ToInt32(ret["scores"]),
                            Coins = Convert.ToInt32(ret["coins"]),
                            BCoins = Convert.ToInt32(Dictretcom["scores"]),
                            Sign = ret["sign"].ToString(),
                            Jointime = Convert.ToInt64(ret["jointime"]),

                            Level_Info_Next_EXP = Convert.ToInt32(Level_Info["next_exp"]),
                            Level_Info_Current_Level = Convert.ToInt32(Level_Info["current_level"]),
                            Level_Info_Current_Min = Convert.ToInt32(Level_Info["current_min"]),
                            Level_Info_Current_EXP = Convert.ToInt32(Level_Info["current_exp"]),

                            VipType = Convert.ToInt32(Dictretcom["type"]),
                            VipStatus = Convert.ToInt32(Dictretcom["status"]),

                            Nameplate_Nid = Convert.ToInt32(nameplate_current["nid"]),
                            Nameplate_Name = nameplate_current["name"].ToString(),
                            Nameplate_Image = nameplate_current["image"].ToString(),
                            Nameplate_Image_Small = nameplate_current["image_small"].ToString(),
                            Nameplate_Level = nameplate_current["level"].ToString(),
                            Nameplate_Condition = nameplate_current["condition"].ToString(),

                            UserStatus = Dictretcom["status"].ToString(),

                            Official_Verify_Type = Convert.ToInt32(vip["official_verify_type"]),
                            Official_Verify_Desc = vip["official_verify_desc"].ToString()
                        };
                        // On success the global login flag, this instance's flag and the shared
                        // UserInfo are all set before returning.
                        PubliConfig.BilibiliIsLogin = true;
                        this.IsLogin = true;
                        PublicVar.UserInfo = User;
                        return User;
                    }
                    else
                    if (ErrorCount++ > 3)
                    {
                        PubliConfig.BilibiliIsLogin = false;
                        this.IsLogin = false;
                        // The fallback profile only carries the fixed not-logged-in name in UName;
                        // every other field keeps its default.
                        return new BilibiliUserInfo() { UName = "未登录" };
                    }
                }
                catch
                {
                    PubliConfig.BilibiliIsLogin = false;
                    this.IsLogin = false;
                    return new BilibiliUserInfo() { UName = "未登录" };
                }
            }
        }
    }
}
