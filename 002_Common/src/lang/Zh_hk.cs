/*
 * Default starts as an empty public dictionary; nothing here adds entries.
 */
using System.Collections.Generic;

namespace Common.lang
{
    /// <summary>
    /// 没有译文的键取默认语言
    /// </summary>
    public static class Zh_hk
    {
        public static Dictionary<string, string> Default = new Dictionary<string, string>();
    }
}
