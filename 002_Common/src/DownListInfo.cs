/*
 * Keeps the list of download records in memory and mirrors it to a JSON file at
 * PubliConfig.DownInfoPath. The list is read from the file lazily on first access. Set and Del
 * update it under a lock and rewrite the whole file after each change. Records are matched by
 * comparing the JSON form of their Pinfo, and Set and Del do nothing until Start is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using Mode;

namespace Common
{
    public static class DownListInfo
    {
        public static bool Start = false;
       
        private static object locker = new object();
        static List<JJ_DownInfo> _DownListInfo = new List<JJ_DownInfo>();
       

        /// <summary>
        /// Loads from the file whenever the list is empty, so an empty list causes a file read on
        /// every access. The count check is outside the lock, and callers receive the live list
        /// rather than a copy.
        /// </summary>
        public static List<JJ_DownInfo> downListInfo 
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get {
                if (_DownListInfo.Count == 0)
                {
                    lock (locker) Init();
                }
                    
                return _DownListInfo;
            }
        }
        /// <summary>
        /// 从数据文件读取初始化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Init()
        {
            try
            {
                if (File.Exists(PubliConfig.DownInfoPath))
                {
                    // A missing file leaves the list empty, and a null parse result becomes an
                    // empty list. A read or parse error is ignored, leaving the previous list in
                    // place.
                    _DownListInfo = JsonToDictionary.JSONToObject<List<JJ_DownInfo>>(File.ReadAllText(PubliConfig.DownInfoPath,Encoding.UTF8));
                    if (_DownListInfo == null) _DownListInfo = new List<JJ_DownInfo>();
                }
            }
            catch { }
        }
        /// <summary>
        ///  更新
        /// </summary>
        /// <param name="Info"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Set(JJ_DownInfo Info)
        {
            if (!Start) return;
            lock (locker)
            {
                // Two records count as the same when their Pinfo serializes to identical JSON
                // text. The first match is replaced; otherwise the record is appended, so a second
                // Set with an equal Pinfo overwrites the earlier entry.
                int Index = _DownListInfo.FindIndex(d => JsonToDictionary.ObjectToJSON(d.Pinfo) == JsonToDictionary.ObjectToJSON(Info.Pinfo));
                if (Index >= 0)
                {
                    _DownListInfo[Index] = Info;
                }
                else
                {
                    _DownListInfo.Add(Info);
                }
                Save();
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Info"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Del(JJ_DownInfo Info)
        {
            if (!Start) return;
            lock (locker)
            {
                try
                {
                    int Index = _DownListInfo.FindIndex(d => JsonToDictionary.ObjectToJSON(d.Pinfo) == JsonToDictionary.ObjectToJSON(Info.Pinfo));
                    // No match means no removal and no file write.
                    if (Index >= 0)
                    {
                        _DownListInfo.RemoveAt(Index);
                        Save();
                    }
                }
                catch { }

            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Save()
        {
            try
            {
                // Writes the whole list each time, overwriting the file. A failed write is
                // ignored, so the file can lag behind the in-memory list.
                string json = JsonToDictionary.ObjectToJSON(_DownListInfo);
                File.WriteAllText(PubliConfig.DownInfoPath, json,Encoding.UTF8);
            }
            catch { }
        }
    }
}
