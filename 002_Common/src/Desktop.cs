/*
 * Creates and deletes a desktop shortcut that starts the running executable from its startup
 * folder.
 */
using System;
using IWshRuntimeLibrary;
using System.Windows.Forms;

namespace Common
{
    public class Desktop
    {
        string lnkName;
        public void CreateShortCut()
        {
            string deskTop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            // lnkName starts with a backslash, so appending it to the desktop folder path gives a
            // full file path.
            IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(deskTop + lnkName);
            link.TargetPath = Application.ExecutablePath; //应用程序文件路径
            link.Arguments = "";
            link.Description = "Hello World !";
            link.WorkingDirectory = Application.StartupPath;
            link.WindowStyle = 1; //应用程序启动状态: 1.默认;  3.最大化启动; 7.最小化启动
            link.Save();
        }

        public void RemoveShortCut()
        {
            string deskTop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // File.Delete does not throw when the shortcut is already gone.
            System.IO.File.Delete(deskTop + lnkName);
        }

        public Desktop()
        {
            // Both methods read this name, so changing it here changes which file is created and
            // removed.
            lnkName = @"\哔哩哔哩工具箱.lnk";
        }

    }
}
