// Stand-in for the Google Data (GData) .NET client, namespace Google.Documents: documents and
// folders, and the requests that list, create, move, delete and download them, all kept in the
// local folder of LocalStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Extensions;

namespace Google.Documents
{
    public class Document
    {
        public enum DocumentType
        {
            Document,
            Folder
        }

        public enum DownloadType
        {
            original
        }

        public Document()
        {
            ParentFolders = new List<string>();
        }

        internal Document(string path, string root) : this()
        {
            DocumentEntry = new DocumentEntry(path);
            Title = Path.GetFileName(path);
            Type = DocumentEntry.IsFolder ? DocumentType.Folder : DocumentType.Document;
            string parent = Path.GetDirectoryName(path);
            // The parents are links, as Self is; the top of the store is no folder.
            if (parent != root)
            {
                ParentFolders.Add(LocalStore.Link(parent));
            }
        }

        public string Title { get; set; }
        public DocumentType Type { get; set; }
        public DocumentEntry DocumentEntry { get; private set; }
        public List<string> ParentFolders { get; private set; }
        public string Self { get { return DocumentEntry == null ? null : LocalStore.Link(DocumentEntry.Path); } }
    }

    public class DocumentsRequest
    {
        private readonly RequestSettings settings;

        public DocumentsRequest(RequestSettings settings)
        {
            this.settings = settings;
        }

        private string Root { get { return LocalStore.Root(settings.Credentials); } }

        private Feed<Document> Feed(IEnumerable<string> paths, string root)
        {
            return new Feed<Document>(paths.Select(p => new Document(p, root)).ToList());
        }

        public Feed<Document> GetDocuments()
        {
            string root = Root;
            return Feed(LocalStore.Walk(root, false), root);
        }

        public Feed<Document> GetFolders()
        {
            string root = Root;
            return Feed(LocalStore.Walk(root, true), root);
        }

        /// <summary>
        /// The documents directly in the folder; its sub folders are not listed.
        /// </summary>
        public Feed<Document> GetFolderContent(Document folder)
        {
            return Feed(Directory.GetFiles(folder.DocumentEntry.Path).OrderBy(f => f, StringComparer.Ordinal), Root);
        }

        /// <summary>
        /// Creates the folder (or an empty document) at the top of the store; an existing folder
        /// of that title there is kept.
        /// </summary>
        public Document CreateDocument(Document document)
        {
            string root = Root;
            string path = Path.Combine(root, document.Title);
            if (document.Type == Document.DocumentType.Folder)
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return new Document(path, root);
        }

        /// <summary>
        /// Moves the entry into the folder (a folder without an entry is the top of the store). A
        /// document there with the same title is replaced.
        /// </summary>
        public Document MoveDocumentTo(Document parent, Document child)
        {
            string root = Root;
            string source = child.DocumentEntry.Path;
            string target = Path.Combine(parent.DocumentEntry == null ? root : parent.DocumentEntry.Path, child.Title);
            if (source != target)
            {
                if (child.DocumentEntry.IsFolder)
                {
                    Directory.Move(source, target);
                }
                else
                {
                    File.Delete(target);
                    File.Move(source, target);
                }
            }
            return new Document(target, root);
        }

        public void Delete<T>(T entry) where T : Document
        {
            // Like every request, it fails without credentials.
            LocalStore.Root(settings.Credentials);
            entry.DocumentEntry.Delete();
        }

        public Stream Download(Document document, Document.DownloadType type)
        {
            LocalStore.Root(settings.Credentials);
            return new MemoryStream(File.ReadAllBytes(document.DocumentEntry.Path));
        }
    }
}
