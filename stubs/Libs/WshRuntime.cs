// Stand-in for IWshRuntimeLibrary, the Windows Script Host COM library, which does not
// exist here. WshShell.CreateShortcut gives a shortcut whose Save writes a small text file
// holding its target, arguments, description, working directory and window style.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName) { FullName = fullName; }
            public string FullName { get; private set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }
            public string WorkingDirectory { get; set; }
            public int WindowStyle { get; set; }

            public void Save()
            {
                string path = FullName.Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, string.Format("[Shortcut]\nTargetPath={0}\nArguments={1}\nDescription={2}\nWorkingDirectory={3}\nWindowStyle={4}\n",
                    TargetPath, Arguments, Description, WorkingDirectory, WindowStyle), Encoding.UTF8);
            }
        }
    }
}
