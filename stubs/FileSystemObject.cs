// Stand-in for the Windows COM class Scripting.FileSystemObject, which Mono lacks: only GetFile and
// DateLastModified, which src/PcOnOffDate.cs reads. The environment variable FSO_ROOT names the
// folder that stands for the drive's root.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Scripting
{
    [ProgId("Scripting.FileSystemObject")]
    public class FileSystemObject
    {
        // C:\WINNT\x.Evt is read as $FSO_ROOT/WINNT/x.Evt. A missing file throws.
        public FileSystemFile GetFile(string path)
        {
            string rest = path.Substring(path.IndexOf(':') + 1).TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
            string localPath = Path.Combine(Environment.GetEnvironmentVariable("FSO_ROOT") ?? "/", rest);
            if (!System.IO.File.Exists(localPath))
            {
                throw new FileNotFoundException("File not found", path);
            }
            return new FileSystemFile(localPath);
        }
    }

    public class FileSystemFile
    {
        private readonly string localPath;

        internal FileSystemFile(string localPath)
        {
            this.localPath = localPath;
        }

        // The last write time in local time, as Windows gives it.
        public DateTime DateLastModified
        {
            get { return System.IO.File.GetLastWriteTime(localPath); }
        }
    }
}
