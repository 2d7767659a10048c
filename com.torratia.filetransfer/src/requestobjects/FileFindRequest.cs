/*
 * Request types built on RequestBase. FileFindRequest holds a starting directory and a list of
 * SearchObject entries, each with a type, a name, a path and a raw path. RenameRequest holds a
 * target type with original and new full paths, and derives the bare old and new names from those
 * paths.
 */
using System.Collections.Generic;
using System.IO;

using com.torratia;
using com.torratia.emaillistener;

namespace com.torratia.filetransfer
{
	namespace requestobjects
	{
  
    
    public class FileFindRequest : RequestBase
		{
			public string StartingDirectory = "";

			public List<SearchObject> Directories = new List<SearchObject>();

			public class SearchObject
			{
        public string FileDirectoryName = "";
        public string FileDirectoryPath = "";
        public string FileDirectoryPathRaw = "";
        /// <summary>
        /// This default is never kept, because the only constructor assigns the type.
        /// </summary>
        public FileDirectoryType FileDirectoryType = FileDirectoryType.Directory;
				public SearchObject(FileDirectoryType fileDirectoryType, string fileDirectoryName, string fileDirectoryPath, string fileDirectoryPathRaw)
				{
          FileDirectoryName = fileDirectoryName;
          FileDirectoryPath = fileDirectoryPath;
          FileDirectoryPathRaw = fileDirectoryPathRaw;
          FileDirectoryType = fileDirectoryType;
				}
			}

			public FileFindRequest(string name)
			{
				Name = name;
			}

		}

		public class RenameRequest : RequestBase
		{
			public FileDirectoryType RenameTargetType;
			public string OriginalFullPath = "";
			public string OriginalName
			{
				get
				{
					string n = "";
					try
					{
						// The type picks DirectoryInfo or FileInfo to read the last path segment,
						// so "C:\a\b.txt" gives "b.txt".
						if (RenameTargetType == FileDirectoryType.Directory)
						{
							n = new DirectoryInfo(OriginalFullPath).Name;
						}
						else
						{
							n = new FileInfo(OriginalFullPath).Name;
						}
					}
					catch
					{
					}
					return n;
				}
			}
			public string NewFullPath = "";
			public string NewName
			{
				get
				{
					string n = "";
					try
					{
						// This follows the same steps as OriginalName, but reads NewFullPath.
						if (RenameTargetType == FileDirectoryType.Directory)
						{
							n = new DirectoryInfo(NewFullPath).Name;
						}
						else
						{
							n = new FileInfo(NewFullPath).Name;
						}
					}
					catch
					{
					}
					return n;
				}
			}

			/// <summary>
			/// This leaves RenameTargetType at its enum default and both paths empty, so both names
			/// read as "".
			/// </summary>
			public RenameRequest()
			{
			}

			public RenameRequest(FileDirectoryType renameTargetType, string originalFullPath, string newFullPath)
			{
				RenameTargetType = renameTargetType;
				OriginalFullPath = originalFullPath;
				NewFullPath = newFullPath;

			}
		}
	}
}
