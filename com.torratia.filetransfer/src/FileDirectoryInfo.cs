using System;
using System.IO;
#if(!NOTWINDOWS)
using System.Windows.Forms;
#endif

namespace com.torratia.filetransfer
{
    public class FileDirectoryInfo
    {
        public String Name = "";
        public long Size;
        public DateTime LastModifiedDate = DateTime.Now;

        public FileDirectoryInfo(String name, long size, DateTime lastModifiedDate)
        {
            Name = name;
            Size = size;
            LastModifiedDate = lastModifiedDate;
        }
    }

    public enum FileDirectoryType
    {
        File,
        Directory,
        CDRom,
        Fixed,
        Network,
        NoRootDirectory,
        Ram,
        Removable,
        EmailAttachment,
        Unknown,
        PipeDelimited
    }
}
