/*
 * A data holder for a season. Season and Episodes are untyped ArrayLists, so readers must cast
 * their items, and every property starts null or zero until set.
 */
using System.Collections;

namespace Mode
{
    /// <summary>
    /// 番剧信息
    /// </summary>
    public class BilibiliSP
    {
        public int SpID { get; set; }
        public string Title { get; set; }
        public string Cover { get; set; }
        public string Description { get; set; }
        public int IsFinish { get; set; }
        public int IsStared { get; set; }
        public int Weekday { get; set; }
        public string CreateTime { get; set; }
        public ArrayList Season { get; set; }
        public ArrayList Episodes { get; set; }
        public string Provinces { get; set; }
    }
}
