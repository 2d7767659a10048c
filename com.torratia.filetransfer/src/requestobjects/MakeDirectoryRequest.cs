/*
 * Request for creating a directory, holding current and selected directory strings and a
 * DirectoryRequest in DirectoryResponse.
 */
using System;

namespace com.torratia.filetransfer.requestobjects
{
    public class MakeDirectoryRequest : RequestBase
    {
        public String CurrentDirectory;
        public String SelectedDirectory;
        public DirectoryRequest DirectoryResponse;

        /// <summary>
        /// Both directory strings start empty and DirectoryResponse is never null after
        /// construction.
        /// </summary>
        public MakeDirectoryRequest(String name)
            : base()
        {
            CurrentDirectory = "";
            SelectedDirectory = "";
            DirectoryResponse = new DirectoryRequest();
            Name = name;
        }
    }
}
