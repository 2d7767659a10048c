namespace com.torratia.filetransfer.requestobjects
{
    /// <summary>
    /// A request to put a file on the recipient's side; OverWrite says whether an existing file of
    /// the same name is replaced.
    /// </summary>
    public class FilePutRequest : FileRequest
    {
        public bool OverWrite;

        public FilePutRequest(string name)
            : base(name)
        {
        }
    }
}
