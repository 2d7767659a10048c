/*
 * Request to move a named item to Destination, which starts empty, with an overwrite flag and a
 * file-or-directory move type.
 */
using System;

namespace com.torratia.filetransfer.requestobjects
{
    public class FileMoveRequest : RequestBase
    {
        public Boolean OverWrite;
        public String Destination;
        public FileDirectoryType MoveType;

        public FileMoveRequest(String name)
        {
            Destination = "";
            Name = name;
        }
    }
}
