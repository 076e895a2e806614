/*
 * Keeps a history as a dictionary from key to value plus a list of keys ordered newest first,
 * capped at 100 entries. Every change writes both collections to their own JSON files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Common
{
    public static class History
    {
        public static void AddHistory(int Av, string Type, string Value)
        {
            try
            {
                // For example Type "video" and Av 123 give the key "video_123".
                string key = string.Format("{0}_{1}", Type, Av);
                if (!PublicVar.histroy.ContainsKey(key)) PublicVar.histroy.Add(key, Value);
                else PublicVar.histroy[key] = Value;

                // Removes every copy of the key so that after the insert it appears once, at the
                // front.
                while (PublicVar.histroyList.Remove(key))
                {
                }
                PublicVar.histroyList.Insert(0, key);

                if (PublicVar.histroyList.Contains(Value)) PublicVar.histroyList.Remove(Value);

                // One key is added per call, so dropping the oldest entry once keeps the list at
                // 100.
                if (PublicVar.histroyList.Count > 100)
                {
                    string last = PublicVar.histroyList[PublicVar.histroyList.Count - 1];
                    PublicVar.histroy.Remove(last);
                    // The oldest key is removed from the dictionary too, keeping both collections
                    // in step.
                    PublicVar.histroyList.Remove(last);
                }

                SaveHistory();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unlike AddHistory, the delete methods are not wrapped in try, though SaveHistory still
        /// swallows write errors.
        /// </summary>
        public static void DeleteAllHistory()
        {
            PublicVar.histroy.Clear();
            PublicVar.histroyList.Clear();
            SaveHistory();
        }

        public static void DeleteHistory(string Key)
        {
            PublicVar.histroy.Remove(Key);
            PublicVar.histroyList.Remove(Key);
            SaveHistory();
        }

        public static void SaveHistory()
        {
            try
            {
                string data = JsonToDictionary.ObjectToJSON(PublicVar.histroy);
                File.WriteAllText(PubliConfig.HistoryPath, data, Encoding.UTF8);
                data = JsonToDictionary.ObjectToJSON(PublicVar.histroyList);
                File.WriteAllText(PubliConfig.HistoryListPath, data, Encoding.UTF8);
            }
            catch
            {

            }
        }
    }
}
