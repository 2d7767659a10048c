namespace com.torratia.filetransfer.requestobjects
{
    /// <summary>
    /// Request object used to remove a directory including all subdirectories and files.
    /// </summary>
    public class RemoveDirectoryRequest : RequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveDirectoryRequest"/> class.
        /// </summary>
        /// <param name="name">The name of the directory to remove.</param>
        public RemoveDirectoryRequest(string name)
        {
            // The folder is identified only by its name, and no ID is assigned here, unlike the
            // drive request.
            this.Name = name;
        }
    }
}
