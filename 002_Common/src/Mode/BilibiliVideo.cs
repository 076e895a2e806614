/*
 * A data holder for a video with its parts in DownLoadData. That list starts null, and the example
 * program reads its Count and iterates it, so whatever builds a video must set the list.
 */
using System.Collections.Generic;

namespace Mode
{
    /// <summary>
    /// 视频信息
    /// </summary>
    public class BilibiliVideo
    {
        public int Av { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Up { get; set; }
        public string UpSign { get; set; }
        public string UpImage { get; set; }
        public string Mid { get; set; }
        public string Img { get; set; }
        public string Sort { get; set; }
        public string SubSort { get; set; }
        public string Key { get; set; }
        public long BilibiliTime { get; set; }
        public long Addtime { get; set; }
        public long LastUpdateTime { get; set; }
        /// <summary>分P</summary>
        public List<BilibiliPInfo> DownLoadData { get; set; }
    }
}
