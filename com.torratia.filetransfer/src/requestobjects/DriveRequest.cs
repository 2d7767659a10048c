using System.Collections.Generic;
using System.IO;

namespace com.torratia.filetransfer.requestobjects
{
    /// <summary>
    /// Request object used to get a list of available drives on a host system.
    /// </summary>
    public class DriveRequest : RequestBase
    {
        /// <summary>
        /// The parent directory of the request.
        /// </summary>
        public string ParentPath;
        /// <summary>
        /// The list of drives.
        /// </summary>
        public List<DriveInfo> Drives;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveRequest"/> class.
        /// </summary>
        public DriveRequest()
        {
            // Empty strings and an empty list stand in for null, so readers of a new request never
            // need a null check.
            this.ParentPath = "";
            // This nested DriveInfo class is used here, not System.IO.DriveInfo, even though
            // System.IO is imported. Only DriveType comes from System.IO.
            this.Drives = new List<DriveInfo>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveRequest"/> class.
        /// </summary>
        /// <param name="id">The unique identification number of the request.</param>
        public DriveRequest(string id)
        {
            // Only the ID differs from the parameterless constructor, so both must keep the same
            // defaults.
            this.ParentPath = "";
            this.Drives = new List<DriveInfo>();
            this.ID = id;
        }

        /// <summary>
        /// Class that holds information about a drive
        /// </summary>
        public class DriveInfo
        {
            /// <summary>
            /// The drive name.
            /// </summary>
            public string Name;
            /// <summary>
            /// The drive's free space in bytes.
            /// </summary>
            public long AvailableFreeSpace;
            /// <summary>
            /// The type of file system on the drive.
            /// </summary>
            public string DriveFormat;
            /// <summary>
            /// The type of drive.
            /// </summary>
            public DriveType DriveType;
            /// <summary>
            /// The path to the drive.
            /// </summary>
            public string RootDirectory;
            /// <summary>
            /// Specifies the total amount of free space available on the drive, in bytes
            /// </summary>
            public long TotalFreeSpace;
            /// <summary>
            /// Specifies the total size of storage space on the drive, in bytes
            /// </summary>
            public long TotalSize;
            /// <summary>
            /// The name of the volume.
            /// </summary>
            public string VolumeLabel;

            /// <summary>
            /// Initializes a new instance of the <see cref="DriveInfo"/> class.
            /// </summary>
            /// <param name="driveName">
            /// Name of the drive Ex: 'C'
            /// </param>
            public DriveInfo(string driveName)
            {
                // Name is cleared and then set from driveName, so it ends up holding driveName,
                // even when that is null.
                this.Name = "";
                this.DriveFormat = "";
                // Fixed is a placeholder until real drive data is filled in, so a fresh entry
                // cannot be told apart from an actual fixed drive.
                this.DriveType = DriveType.Fixed;
                this.RootDirectory = "";
                this.VolumeLabel = "";
                this.Name = driveName;
            }
        }
    }
}
