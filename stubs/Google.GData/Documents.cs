// Stand-in for the Google Data (GData) .NET client, namespace Google.GData.Documents: the documents
// service and its entries, kept in the local folder of LocalStore instead of Google's servers.
using System;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Documents
{
    public class DocumentsListQuery : FeedQuery
    {
    }

    public class DocumentsFeed : AtomFeed
    {
    }

    public class DocumentsService : Service
    {
        public DocumentsService(string applicationName) : base("writely", applicationName) { }

        /// <summary>
        /// Lists the store for the signed-in user; without credentials it fails as a sign-in would.
        /// </summary>
        public DocumentsFeed Query(DocumentsListQuery query)
        {
            DocumentsFeed feed = new DocumentsFeed();
            feed.Feed = LocalStore.Link(LocalStore.Root(Credentials));
            return feed;
        }

        /// <summary>
        /// Copies the file into the top of the store. The title is documentName, or the file's
        /// name, without its extension: callers look an upload up by that name and add ".txt" to
        /// a download whose title has none. An upload replaces a top-level document of that title.
        /// </summary>
        public DocumentEntry UploadDocument(string fileName, string documentName)
        {
            string title = Path.GetFileNameWithoutExtension(documentName ?? fileName);
            string path = Path.Combine(LocalStore.Root(Credentials), title);
            File.Copy(fileName, path, true);
            return new DocumentEntry(path);
        }
    }

    public class DocumentEntry : AtomEntry
    {
        internal DocumentEntry(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }

        public bool IsFolder { get { return Directory.Exists(Path); } }

        public string Etag
        {
            get { return "\"" + (IsFolder ? Directory.GetLastWriteTimeUtc(Path) : File.GetLastWriteTimeUtc(Path)).Ticks + "\""; }
        }

        public string AccessControlList { get { return LocalStore.Link(Path) + "/acl"; } }

        public void Delete()
        {
            if (IsFolder)
            {
                Directory.Delete(Path, true);
            }
            else
            {
                File.Delete(Path);
            }
        }
    }
}
