/*
 * The download addresses of one cid as a list of segments, plus the flag _1080P.
 */
using System.Collections.Generic;

namespace Mode
{
    /// <summary>
    /// 下载地址信息
    /// </summary>
    public class bilibiliDownInfo
    {
        public int CID { get; set; }
        public List<DownInfoDurl> Durls { get; set; }
        public bool _1080P { get; set; }
    }
}
