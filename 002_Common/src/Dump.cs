/*
 * Holds a static list of objects and a title, shared program-wide.
 */
using System.Collections.Generic;

namespace Common
{
    public static class Dump
    {
        public static List<object> batchList = new List<object>();
        public static string batchTitle = "";
    }
}
