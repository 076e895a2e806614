/*
 * Downloads the comment XML for a cid and converts it with an external program.
 */
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Common
{
    public static class Helper
    {
        public static bool DownloadXmlFile(string saveFilePath, int cid)
        {
            try
            {
                // The protocol comes from the config, so the same code works for http and https.
                string url = string.Format("{0}://comment.bilibili.com/{1}.xml", PubliConfig.HttpProt, cid);
                string Html = NewC.GET_HTTP(url, "", false);

                File.WriteAllText(saveFilePath, Html, Encoding.UTF8);
                // GetAss swallows its own errors, so true only means the XML was written, not that
                // conversion worked.
                GetAss(saveFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void GetAss(string XmlPath)
        {
            try
            {
                Process p = new Process();

                p.StartInfo.FileName = PubliConfig.Danmu2AssFilePath;

                // The path is quoted so a path with spaces reaches the converter as one argument.
                p.StartInfo.Arguments = string.Format("\"{0}\"", XmlPath);

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // The call blocks until the converter exits.
                p.WaitForExit();
                p.Close();
            }
            catch
            {

            }

        }
    }
}
