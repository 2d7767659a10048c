/*
 * Request object for a directory listing, which forms a tree through ChildDirectories and Files
 * and carries flags asking for sizes and child directories. Every constructor starts both lists
 * empty and sets LastModifiedDate to the current local time.
 */
using System;
using System.Collections.Generic;

namespace com.torratia.filetransfer.requestobjects
{
    public class DirectoryRequest: RequestBase
    {
        public String ParentPath;
        public String Path;
        public List<DirectoryRequest> ChildDirectories;
        public List<FileRequest> Files;
        /// <summary>
        /// No constructor sets this flag, IncludeChildDirectories or Size, so they start as false
        /// or zero.
        /// </summary>
        public Boolean IncludeSize;
        public Boolean IncludeChildDirectories;
        public Int64 Size;
        public DateTime LastModifiedDate;

        public DirectoryRequest()
        {
            ParentPath = "";
            Path = "";
            ChildDirectories = new List<DirectoryRequest>();
            Files = new List<FileRequest>();
            LastModifiedDate = System.DateTime.Now;
        }
        public DirectoryRequest(String path)
        {
            ParentPath = "";
            Path = "";
            ChildDirectories = new List<DirectoryRequest>();
            Files = new List<FileRequest>();
            LastModifiedDate = System.DateTime.Now;
            Path = path;
        }
        public DirectoryRequest(String path, String id)
        {
            ParentPath = "";
            Path = "";
            ChildDirectories = new List<DirectoryRequest>();
            Files = new List<FileRequest>();
            LastModifiedDate = System.DateTime.Now;
            Path = path;
            // ID comes from RequestBase, and only this constructor sets it.
            ID = id;
        }
    }
}
