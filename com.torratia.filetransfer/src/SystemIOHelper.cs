using System;
using System.IO;

namespace com.torratia.filetransfer
{
    public class SystemIOHelper
    {
        /// <summary>
        /// A directory path is valid when it is given, holds no invalid path characters and is
        /// a full (rooted) path. Whether it exists is not checked here.
        /// </summary>
        public static bool IsDirectoryValid(string path, out string errorMessage)
        {
            errorMessage = "";
            if (path == null || path.Trim().Length == 0)
                errorMessage = "Please enter a directory";
            else if (path.IndexOfAny(Path.GetInvalidPathChars()) > -1)
                errorMessage = "The directory contains invalid characters";
            else if (!Path.IsPathRooted(path))
                errorMessage = "Please enter the full path of the directory";
            return errorMessage.Length == 0;
        }
    }
}
