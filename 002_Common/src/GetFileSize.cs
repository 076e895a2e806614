/*
 * Adds up the lengths of all files under a folder, subfolders included; an empty folder gives 0,
 * and any error, such as a missing folder or denied access, gives -1.
 */
using System.IO;

namespace Common
{
    public static class GetFileSize
    {
        /// <summary>
        /// 目录下所有文件的字节数, 无法读取时为 -1
        /// </summary>
        public static long GetDirectorySpace(string dirPath)
        {
            try
            {
                long bytes = 0;
                foreach (FileInfo file in new DirectoryInfo(dirPath).GetFiles("*", SearchOption.AllDirectories))
                    bytes += file.Length;
                return bytes;
            }
            catch
            {
                return -1;
            }
        }
    }
}
