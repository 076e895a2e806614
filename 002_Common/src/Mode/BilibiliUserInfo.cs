/*
 * A flat data holder for an account, with no logic of its own. Properties sharing a prefix
 * (Level_Info_, Nameplate_, Official_Verify_) group related values, and Jointime is a long while
 * the other counters are int. PublicVar starts its UserInfo as an instance whose UName is empty
 * and whose other properties hold their defaults, so code checking for a signed-in account can
 * test UName.
 */
namespace Mode
{
    /// <summary>
    /// 账户信息
    /// </summary>
    public class BilibiliUserInfo
    {
        public int Mid { get; set; }
        public string UName { get; set; }
        public string Face { get; set; }
        public int Scores { get; set; }
        public int Coins { get; set; }
        public int BCoins { get; set; }
        public string Sign { get; set; }
        public long Jointime { get; set; }
        public int Level_Info_Next_EXP { get; set; }
        public int Level_Info_Current_Level { get; set; }
        public int Level_Info_Current_Min { get; set; }
        public int Level_Info_Current_EXP { get; set; }
        public int VipType { get; set; }
        public int VipStatus { get; set; }
        public int Nameplate_Nid { get; set; }
        public string Nameplate_Name { get; set; }
        public string Nameplate_Image { get; set; }
        public string Nameplate_Image_Small { get; set; }
        public string Nameplate_Level { get; set; }
        public string Nameplate_Condition { get; set; }
        public string UserStatus { get; set; }
        public int Official_Verify_Type { get; set; }
        public string Official_Verify_Desc { get; set; }
    }
}
