/*
 * Looks up UI text by key in per-language tables. Built-in tables are registered first; on the
 * first lookup, Init reads the saved language choice, merges .txt tables from the language folder
 * and writes every table back there as a file. GetMsg then picks the configured language and falls
 * back to the default table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.IO;

namespace Common
{
    public static class Language
    {

        /// <summary>
        /// Static initializers run in textual order, so these fields must come before language or
        /// its values would be null.
        /// </summary>
        static Dictionary<string, string> Default = Common.lang.Zh_cn.Default;
        static Dictionary<string, string> En_us = Common.lang.En_us.Default;
        static Dictionary<string, string> Zh_hk = Common.lang.Zh_hk.Default;
        static Dictionary<string, string> Ja_jp = Common.lang.Ja_jp.Default;
        static Dictionary<string, string> Zh_tw = Common.lang.Zh_tw.Default;

        /// <summary>
        /// zh_cn and Default start as the same table, but loading zh_cn.txt replaces only the zh_cn
        /// entry, leaving Default built-in.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> language = new Dictionary<string, Dictionary<string, string>>(){
            { "zh_cn",Default},
            { "zh_hk",Zh_hk},
            { "zh_tw",Zh_tw},
            { "en_us",En_us},
            { "ja_jp",Ja_jp},
            { "Default",Default}
        };

        public static string GetMsg(string Key)
        {
            try
            {
                if (first) Init();

                // The fallback table name comes from app settings and is "Default" when the
                // setting is absent.
                string defaultLanguage = ConfigurationManager.AppSettings["Default"] ?? "Default";

                if (!language.ContainsKey(PubliConfig.Language))
                {
                    // A key missing from the fallback table throws, which the catch turns into "".
                    return language[defaultLanguage][Key].Replace("\r", "");
                }
                else
                {
                    if (language[PubliConfig.Language].ContainsKey(Key))
                    {
                        return language[PubliConfig.Language][Key].Replace("\r", "");
                    }
                    else
                    {
                        return language[defaultLanguage][Key].Replace("\r", "");
                    }

                }


            }
            catch
            {
                return "";
            }
        }







        #region 初始化

        static bool first = true;
        static void Init()
        {
            try
            {
                // Cleared before any work, so a failing Init is not retried on later lookups.
                first = false;
                if (File.Exists(PubliConfig.LanguageSaveFile))
                {
                    PubliConfig.Language = File.ReadAllText(PubliConfig.LanguageSaveFile, Encoding.UTF8);
                }


                DirectoryInfo folder = new DirectoryInfo(PubliConfig.LanguageDir);
                if (!folder.Exists)
                {
                    folder.Create();
                    // When the folder had to be created, nothing is loaded or written back on this
                    // run.
                    return;
                }

                foreach (FileInfo file in folder.GetFiles())
                {
                    if (file.Extension.ToLower() != ".txt") continue;

                    try
                    {
                        // The lowercased file name becomes the language key, so "En_US.txt"
                        // replaces the en_us table; a file named default.txt maps to "default",
                        // not "Default".
                        string key = file.Name.Replace(file.Extension, "").ToLower();
                        string data = File.ReadAllText(file.FullName, Encoding.UTF8);
                        if (language.ContainsKey(key)) language[key] = JsonToDictionary.JSONToObject<Dictionary<string, string>>(data);
                        else language.Add(key, JsonToDictionary.JSONToObject<Dictionary<string, string>>(data));
                    }
                    catch
                    {

                    }
                }



                foreach (string key in language.Keys)
                {
                    //过滤掉默认语言文件
                    if (key == "Default") continue;

                    string data = JsonToDictionary.ObjectToJSON(language[key]);
                    // Carriage returns are written as escaped text; GetMsg strips any real ones on
                    // lookup.
                    data = data.Replace("\r", "\\r");

                    File.WriteAllText(string.Format(@"{0}\{1}.txt", PubliConfig.LanguageDir, key), data, Encoding.UTF8);
                }








            }
            catch
            {

            }
        }
        #endregion
    }
}
