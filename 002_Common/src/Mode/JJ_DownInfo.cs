/*
 * A download job: the part to fetch and two flags, both false by default.
 */
namespace Mode
{
    /// <summary>
    /// 下载任务
    /// </summary>
    public class JJ_DownInfo
    {
        public BilibiliPInfo Pinfo { get; set; }
        public bool have1080P { get; set; }
        public bool is1080P { get; set; }
    }
}
