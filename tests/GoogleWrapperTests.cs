/*
 * Exercises the Google Docs wrapper against a GData store that the constructor points at a new
 * temp folder through GDATA_STORE, so each test starts with an empty account. A second temp folder
 * holds the local files the tests make and the ones they get back. Most tests sign in through
 * SignedIn and build seeded random files with NewFile. They then push the files up with one of the
 * wrapper's upload methods, pull them back, and compare bytes with AssertSameFiles. Dispose clears
 * the variable and deletes both folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.torratia.google;
using Google.Documents;
using Google.GData.Client;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The Google Docs wrapper's jobs, run on the GData stand-in, whose store is a fresh temp
    /// folder for each test (GDATA_STORE).
    /// </summary>
    public class GoogleWrapperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these initializers make a fresh pair of
        /// folders per test: store backs the GData service and work holds local inputs and
        /// downloads.
        /// </summary>
        private readonly string store = NewFolder();
        private readonly string work = NewFolder();

        /// <summary>
        /// Runs before each test body, so every wrapper the test creates afterwards finds this
        /// test's store in the variable.
        /// </summary>
        public GoogleWrapperTests()
        {
            Environment.SetEnvironmentVariable("GDATA_STORE", store);
        }

        public void Dispose()
        {
            // The variable is cleared before the folders go, so nothing later in the process is
            // pointed at a deleted store.
            Environment.SetEnvironmentVariable("GDATA_STORE", null);
            // Recursive deletes; a file still held open in either tree may make Delete throw and
            // fail the test during cleanup.
            Directory.Delete(store, true);
            Directory.Delete(work, true);
        }

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, which keeps the name unique
            // inside the shared temp folder.
            string path = Path.Combine(Path.GetTempPath(), "gw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Returns a wrapper that is already logged in; if Login returns false, the test fails with
        /// the error text from Login as its message.
        /// </summary>
        private static GoogleWrapper SignedIn()
        {
            GoogleWrapper google = new GoogleWrapper();
            string error;
            Assert.True(google.Login("user@example.com", "secret", out error), error);
            return google;
        }

        /// <summary>
        /// Creates the folder if it is missing, so callers can name a subfolder that does not exist
        /// yet.
        /// </summary>
        private string NewFile(string folder, string name, int length, int seed)
        {
            Directory.CreateDirectory(folder);
            byte[] data = new byte[length];
            // A fixed seed makes the bytes repeatable, and distinct seeds across calls keep files
            // different, so a mixed-up download would not compare equal.
            new Random(seed).NextBytes(data);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Each original is matched to the file of the same name directly under folder. A missing
        /// file makes ReadAllBytes throw, which also fails the test. Extra files in the folder are
        /// not checked.
        /// </summary>
        private static void AssertSameFiles(string[] originals, string folder)
        {
            foreach (string original in originals)
            {
                Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(original))));
            }
        }

        [Fact]
        public void Login_SignsInOnceAndFolderWorkNeedsIt()
        {
            GoogleWrapper google = new GoogleWrapper();
            // Before Login, folder work is refused with a false return and a message saying a
            // login is needed, rather than with an exception.
            Assert.False(google.CreateFolder("early"));
            Assert.Contains("logged in", google.LastErrorMessage);

            string error;
            Assert.True(google.Login("user@example.com", "secret", out error));
            Assert.True(google.LoggedIn);
            // A second Login with other credentials still returns true but keeps the first
            // username, so the first session stays the active one.
            Assert.True(google.Login("other@example.com", "other", out error));
            Assert.Equal("user@example.com", google.Username);
            Assert.True(google.CreateFolder("early"));
        }

        [Fact]
        public void CreateFolder_EnsureFullPath_FolderExist_FindFolder_NestAndReuseFolders()
        {
            GoogleWrapper google = SignedIn();
            // The one-argument CreateFolder returns bool, while the overloads that take a parent
            // return the Document, whose Self and ParentFolders the checks below compare.
            Assert.True(google.CreateFolder("Top"));
            Document child = google.CreateFolder("Child", "Top");
            // The lookup ignores case: "top" finds the folder titled "Top".
            Assert.Contains(google.FindFolder("top").Single().Self, child.ParentFolders);
            // Another client puts a second "Child" in a folder listed before "Top".
            DocumentsRequest other = new DocumentsRequest(new RequestSettings("other", "user@example.com", "secret"));
            Document folder = new Document { Type = Document.DocumentType.Folder, Title = "Child" };
            // The empty parent makes "Another" a top-level folder, and the other client's "Child"
            // is moved into it.
            other.MoveDocumentTo(google.CreateFolder("Another", ""), other.CreateDocument(folder));
            Assert.Equal(2, google.FindFolder("Child").Length);
            // With two folders titled "Child", asking again under "Top" gives back the existing
            // child of "Top", not the other one and not a new folder.
            Assert.Equal(child.Self, google.CreateFolder("Child", "Top").Self);
            // A parent that does not exist is an exception, not a false return.
            Assert.Throws<ApplicationException>(() => google.CreateFolder("Orphan", "Missing"));

            string error;
            // Path.Combine uses the platform's separator, so EnsureFullPath is expected to split
            // the path on it into a, b and c.
            string path = Path.Combine("a", "b", "c");
            Assert.True(google.EnsureFullPath(path, out error), error);
            // The second call must reuse the existing chain; the Single calls below fail if any of
            // a, b or c was made twice.
            Assert.True(google.EnsureFullPath(path, out error), error);
            Document b = google.FindFolder("b").Single();
            Assert.Contains(google.FindFolder("a").Single().Self, b.ParentFolders);
            Assert.Contains(b.Self, google.FindFolder("c").Single().ParentFolders);
            // FolderExist also ignores case, and an unknown title gives false and an empty
            // FindFolder result.
            Assert.True(google.FolderExist("C"));
            Assert.False(google.FolderExist("d"));
            Assert.Empty(google.FindFolder("d"));
            // A "b" asked for under another parent is made there, not taken from "a".
            Document x = google.CreateFolder("x", (Document)null);
            Assert.Contains(x.Self, google.CreateFolder("b", x).ParentFolders);
            // Two "b" folders now exist, one under "a" and one under "x".
            Assert.Equal(2, google.FindFolder("b").Length);
        }

        [Fact]
        public void UploadFile_StoresTheFileInTheFolder()
        {
            GoogleWrapper google = SignedIn();
            string file = NewFile(work, "report.bin", 3000, 1);
            google.CreateFolder("Reports");
            string acl, error;
            List<string> uploaded = new List<string>();
            // The event is expected to fire once per uploaded file, carrying its local path.
            google.UploadFileEvent += (sender, name) => uploaded.Add(name);

            // The empty title argument leaves the naming to the wrapper, and the listing below
            // shows the title became the file name without its extension.
            Assert.True(google.UploadFile(file, "", "Reports", out acl, out error), error);
            Assert.NotEmpty(acl);
            Assert.Equal(new[] { file }, uploaded);
            string[] titles;
            Assert.True(google.GetFilesInDirectory("Reports", out titles, out error), error);
            // The listing returns titles only, so the single entry proves the upload went into
            // Reports.
            Assert.Equal(new[] { "report" }, titles);

            string back = Path.Combine(work, "back");
            Directory.CreateDirectory(back);
            // The document is found by its title "report" and written under the new local name
            // copy.bin.
            Assert.True(google.RetrieveFile("report", back, "copy.bin", out error), error);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(back, "copy.bin")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("parts key")]
        public void UploadFileParts_ThenRetrieveFilesAndRetrieveFile_GiveBackTheFiles(string key)
        {
            GoogleWrapper google = SignedIn();
            // With a 600 limit, the files of 1,500 and 700 bytes both need more than one part.
            string[] files = { NewFile(work, "one.dat", 1500, 2), NewFile(work, "two.dat", 700, 3) };
            // id starts empty and is passed by ref; the upload fills it with the name of the
            // folder holding the parts, which FolderExist then finds.
            string id = "";
            List<KeyValuePair<string, string>> acl;
            string[] errors;
            // The null second argument and the key under test are passed straight through; the
            // same key must be given on every retrieval below.
            Assert.True(google.UploadFileParts(files, null, 600, ref id, key, out acl, out errors));
            Assert.Empty(errors);
            // acl is expected to hold more than three entries for this upload.
            Assert.True(acl.Count > 3);
            Assert.True(google.FolderExist(id));

            string byFolder = Path.Combine(work, "byFolder");
            Directory.CreateDirectory(byFolder);
            List<KeyValuePair<string, string>> finalFiles;
            string error;
            // The first retrieval names the group by folder in the first slot and gives no cache
            // folder.
            Assert.True(google.RetrieveFiles(id, "", "", byFolder, null, false, out finalFiles, key, out error), error);
            AssertSameFiles(files, byFolder);

            string cache = Path.Combine(work, "cache");
            string byId = Path.Combine(work, "byId");
            Directory.CreateDirectory(cache);
            Directory.CreateDirectory(byId);
            // The second retrieval gives the id in the second slot instead, with a cache folder
            // and true for the flag; both routes must rebuild the same bytes.
            Assert.True(google.RetrieveFiles("", id, cache, byId, "", true, out finalFiles, key, out error), error);
            AssertSameFiles(files, byId);

            string byPart = Path.Combine(work, "byPart");
            Directory.CreateDirectory(byPart);
            // Retrieving by id fetches every file of the group, and the null local name keeps each
            // file's own name.
            Assert.True(google.RetrieveFile(id, byPart, null, false, key, out error), error);
            AssertSameFiles(files, byPart);
            // A second retrieval into the same folder fails with an "already exists" error rather
            // than overwriting.
            Assert.False(google.RetrieveFile(id, byPart, null, false, key, out error));
            Assert.Contains("already exists", error);
            // An empty local name keeps each file's own name.
            string byOwnName = Path.Combine(work, "byOwnName");
            Directory.CreateDirectory(byOwnName);
            Assert.True(google.RetrieveFile(id, byOwnName, "", false, key, out error), error);
            AssertSameFiles(files, byOwnName);
        }

        [Fact]
        public void UploadDirectory_ThenRetrieveDirectory_GiveBackTheFiles()
        {
            GoogleWrapper google = SignedIn();
            string folder = Path.Combine(work, "Outbox");
            string[] files = { NewFile(folder, "a.txt", 900, 4), NewFile(folder, "b.txt", 400, 5) };
            List<KeyValuePair<string, string>> acl;
            string[] errors;
            Assert.False(google.UploadDirectory(folder, "Missing", false, 500, "", out acl, out errors));
            Assert.True(google.UploadDirectory(folder, null, false, 500, "", out acl, out errors), string.Join(";", errors));

            string back = Path.Combine(work, "back");
            Directory.CreateDirectory(back);
            Assert.True(google.RetrieveDirectory("Outbox", back, false, "", out errors), string.Join(";", errors));
            AssertSameFiles(files, back);
        }

        [Fact]
        public void UploadFileParts_AndSetPermissions_ReportWhatFailed()
        {
            GoogleWrapper google = SignedIn();
            // The id is chosen up front so that a folder can be pre-made with the title of the
            // upload's first part.
            string id = Guid.NewGuid().ToString("N");
            // A folder with the only part's title in the target folder makes that part's move fail.
            google.CreateFolder(id + "_Part_1_1", google.CreateFolder("g.dat", (Document)null));
            List<KeyValuePair<string, string>> acl;
            string[] errors;
            // 50 bytes at a 4,000 limit fit in one part, so the blocked move is the only failure:
            // the call returns false with exactly one error, and acl still holds one entry, which
            // is used below.
            Assert.False(google.UploadFileParts(new[] { NewFile(work, "g.dat", 50, 17) }, null, 4000, ref id, "", out acl, out errors));
            Assert.Single(errors);

            // The stand-in keeps no access lists, so the rule for the uploaded description fails.
            Assert.Throws<ApplicationException>(() => google.SetPermissions(id + "_AttachmentInfo", new[] { "friend@example.com" }, "user", acl.Single().Value));
        }

        [Fact]
        public void UploadDirectoryFileByFile_UploadsIntoTheCacheFolderAndEmptiesTheDirectory()
        {
            GoogleWrapper google = SignedIn();
            string first = Path.Combine(work, "first");
            string second = Path.Combine(work, "second");
            NewFile(first, "x.eml", 100, 6);
            NewFile(first, "y.eml", 100, 7);
            NewFile(second, "z.eml", 100, 8);
            string error;
            // Each directory is uploaded into a folder named after it, under a "cache" folder that
            // sits beneath the add-in's top folder.
            Assert.True(google.UploadDirectoryFileByFile(first, out error), error);
            Assert.True(google.UploadDirectoryFileByFile(second, out error), error);

            // Uploaded files are removed locally, so the first directory is left empty.
            Assert.Empty(Directory.GetFiles(first));
            Document cache = google.FindFolder("cache").Single();
            // A single "cache" after two calls shows the second upload reused the folder made by
            // the first.
            Assert.Contains(google.FindFolder("TorraTia").Single().Self, cache.ParentFolders);
            Assert.Contains(cache.Self, google.FindFolder("second").Single().ParentFolders);
            string[] titles;
            Assert.True(google.GetFilesInDirectory("first", out titles, out error), error);
            // Titles are sorted before comparing because the listing order is not relied on.
            Assert.Equal(new[] { "x", "y" }, titles.OrderBy(t => t));
        }

        [Fact]
        public void SaveFileParts_WritesPartsThatJoinBackLocally()
        {
            GoogleWrapper google = SignedIn();
            // Files of 1,200 and 10 bytes at a 500 limit; the larger one needs several parts, and
            // the smaller fits in one.
            string[] files = { NewFile(work, "c.dat", 1200, 9), NewFile(work, "d.dat", 10, 10) };
            string parent = Path.Combine(work, "parts");
            Directory.CreateDirectory(parent);
            string id = "";
            string[] names, errors;
            // Parts and a description file are written into a subfolder of parent named after the
            // new id, and the returned names end with that description file.
            Assert.True(google.SaveFileParts(files, parent, 500, ref id, "k", out names, out errors));
            Assert.Empty(errors);
            Assert.Equal(id + "_AttachmentInfo.txt", names.Last());
            string partsFolder = Path.Combine(parent, id);
            Assert.Equal(names.OrderBy(n => n), Directory.GetFiles(partsFolder).Select(Path.GetFileName).OrderBy(n => n));
            // Nothing is uploaded: the account still has no documents.
            Assert.Empty(google.GetDocuments().Entries);

            List<KeyValuePair<string, string>> joined;
            string error;
            // The join uses the same key "k". Afterwards the part files are still in place, as
            // many as the names minus the description file.
            Assert.True(google.JoinFilesFromBase64StringParts(partsFolder, id, false, out joined, "k", out error), error);
            Assert.Equal(names.Length - 1, Directory.GetFiles(partsFolder, id + "_Part_*").Length);
            // Each pair holds the rebuilt file's path as Key and its original name as Value, in
            // upload order.
            Assert.Equal(new[] { "c.dat", "d.dat" }, joined.Select(j => j.Value));
            Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(joined[0].Key));
            Assert.Equal(File.ReadAllBytes(files[1]), File.ReadAllBytes(joined[1].Key));
        }

        [Fact]
        public void GetFilesInDirectory_AndGetFilesMatchingName_ListTitles()
        {
            GoogleWrapper google = SignedIn();
            google.CreateFolder("Docs");
            string acl, error;
            // Explicit titles keep their extensions here, yet the listing still shows them without
            // one.
            foreach (string name in new[] { "Invoice-2020.pdf", "invoice-2021.pdf", "notes.txt" })
            {
                Assert.True(google.UploadFile(NewFile(work, name, 50, 11), name, "Docs", out acl, out error), error);
            }
            // loose.txt goes to the top level, so it must not appear in the Docs listing.
            Assert.True(google.UploadFile(NewFile(work, "loose.txt", 50, 12), "loose.txt", "", out acl, out error), error);

            string[] titles;
            // Folder name and plain title both match regardless of case. The ordinal sort puts
            // "Invoice-2020" before "invoice-2021" because upper-case letters come first.
            Assert.True(google.GetFilesInDirectory("docs", out titles, out error), error);
            Assert.Equal(new[] { "Invoice-2020", "invoice-2021", "notes" }, titles.OrderBy(t => t, StringComparer.Ordinal));
            Assert.True(google.GetFilesMatchingName("NOTES", out titles, out error), error);
            Assert.Equal(new[] { "notes" }, titles);
            // With asterisks as wildcards the match keeps case: "*nvoice-202*" finds both
            // invoices, while "*Invoice*" finds only the capitalised one.
            Assert.True(google.GetFilesMatchingName("*nvoice-202*", out titles, out error), error);
            Assert.Equal(2, titles.Length);
            Assert.True(google.GetFilesMatchingName("*Invoice*", out titles, out error), error);
            Assert.Equal(new[] { "Invoice-2020" }, titles);
        }

        [Fact]
        public void DeleteDocument_DeleteDocuments_AndDeleteFolder_RemoveThem()
        {
            GoogleWrapper google = SignedIn();
            string id = "";
            List<KeyValuePair<string, string>> acl;
            string[] errors, titles;
            string error;
            // Two files at a 400 limit give a group of parts whose titles contain the id.
            Assert.True(google.UploadFileParts(new[] { NewFile(work, "e.dat", 900, 13), NewFile(work, "f.dat", 9, 14) }, null, 400, ref id, "", out acl, out errors));
            google.CreateFolder("Keep");
            Assert.True(google.UploadFile(NewFile(work, "keep.txt", 20, 15), "", "Keep", out _, out error), error);
            Assert.True(google.UploadFile(NewFile(work, "drop.txt", 20, 16), "", "Keep", out _, out error), error);

            // The title is matched regardless of case, and only that one document goes.
            Assert.True(google.DeleteDocument("DROP", out error), error);
            Assert.True(google.GetFilesInDirectory("Keep", out titles, out error), error);
            Assert.Equal(new[] { "keep" }, titles);

            // Every document whose title contains the id is removed, while the unrelated "keep"
            // survives.
            Assert.True(google.DeleteDocuments(id, out errors));
            Assert.Empty(google.FindDocument("*" + id + "*"));
            Assert.Single(google.FindDocument("keep"));

            // The parts folder is removed on its own. Deleting Keep also takes the document still
            // inside it, since the account ends with no entries at all.
            Assert.True(google.DeleteFolder(id, out error), error);
            Assert.False(google.FolderExist(id));
            Assert.True(google.DeleteFolder("Keep", out error), error);
            Assert.Empty(google.GetDocuments().Entries);
        }
    }
}
