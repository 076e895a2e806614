/*
 * A mutable data holder for one part. Only Type and Qu get initial values of their own; every
 * other property starts at zero, null or false until other code sets it.
 */
namespace Mode
{
    /// <summary>
    /// 分P信息
    /// </summary>
    public class BilibiliPInfo
    {
        public int Av { get; set; }
        public int Cid { get; set; }
        public double P { get; set; }
        public string Name { get; set; }
        public string PName { get; set; }
        public string Provinces { get; set; }
        /// <summary>下载类型, 临时文件名以它结尾</summary>
        public string Type { get; set; } = "flv";
        public bool IsMp4 { get; set; }
        /// <summary>画质, -1 不锁定</summary>
        public int Qu { get; set; } = -1;
        public int AnimeCID { get; set; }
    }
}
