/*
 * One segment of a download; the example prints Size as bytes and Length as milliseconds.
 */
namespace Mode
{
    /// <summary>
    /// 一个分段的下载地址
    /// </summary>
    public class DownInfoDurl
    {
        public int Order { get; set; }
        public long Length { get; set; }
        public long Size { get; set; }
        public string[] Urls { get; set; }
    }
}
