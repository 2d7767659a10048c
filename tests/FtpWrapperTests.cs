/*
 * Tests the FTPWrapper client against a live FTP server hosted in the same test process, covering
 * folder creation, split-and-join of files into plain, encrypted or Base64 parts, and whole-folder
 * uploads and downloads. FtpServerFixture starts the server once and is shared by every test in
 * FtpWrapperTests. Each test builds its own scratch folder and names remote items with a per-test
 * id, so tests sharing one server root do not collide. Files are made by Write with seeded random
 * bytes, and joined or downloaded copies are compared byte for byte with those originals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using com.torratia.emaillibrary;
using com.torratia.fileuploaddownload.common;
using com.torratia.ftp;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// A real FTP server (FubarDev.FtpServer, in this process) on a free port of 127.0.0.1, serving
    /// a temp folder to the user "tester" with the password "secret".
    /// </summary>
    public class FtpServerFixture : IDisposable, IMembershipProvider
    {
        /// <summary>
        /// A fresh GUID folder under the system temp path, so each fixture serves an empty root
        /// that Dispose can delete as a whole.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "FtpWrapperTests", Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly ServiceProvider provider;
        readonly IFtpServerHost host;

        public FtpServerFixture()
        {
            Directory.CreateDirectory(Root);
            // Binding to port 0 makes the OS pick a free port. The listener is stopped right after
            // reading it so the FTP server can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServiceCollection services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = Root);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = Port; });
            // The fixture registers itself as the membership provider, so every login to the
            // server is checked by ValidateUserAsync.
            services.AddSingleton<IMembershipProvider>(this);
            services.AddFtpServer(b => b.UseDotNetFileSystem());
            provider = services.BuildServiceProvider();
            host = provider.GetRequiredService<IFtpServerHost>();
            // Blocks until the server has started, so tests can connect as soon as the fixture
            // exists.
            host.StartAsync(CancellationToken.None).Wait();
        }

        /// <summary>
        /// Accepts only the exact pair tester/secret and rejects any other pair as an invalid
        /// login. A successful login carries a principal whose name claim is the user name.
        /// </summary>
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {
            if (username == "tester" && password == "secret")
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser,
                    new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, username) }, "test"))));
            return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
        }

        /// <summary>
        /// Returns a wrapper already logged in to this server. If Connect returns false, the
        /// assertion fails the test with the wrapper's last error text.
        /// </summary>
        public FTPWrapper Connect()
        {
            FTPWrapper ftp = new FTPWrapper();
            ftp.Hostname = "127.0.0.1";
            ftp.Port = Port;
            ftp.Username = "tester";
            ftp.Password = "secret";
            Assert.True(ftp.Connect(), ftp.LastErrorText);
            return ftp;
        }

        public void Dispose()
        {
            // The host is stopped before the service provider that owns it is disposed. Any error
            // deleting the root is swallowed so cleanup cannot fail the test run.
            host.StopAsync(CancellationToken.None).Wait();
            provider.Dispose();
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    public class FtpWrapperTests : IClassFixture<FtpServerFixture>, IDisposable
    {
        readonly FtpServerFixture server;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so dir and id are unique per
        /// test even though the server fixture is shared.
        /// </summary>
        readonly string dir = ZipHelper.GetTempPath("ftptests-" + Guid.NewGuid().ToString("N"));
        readonly string id = Guid.NewGuid().ToString("N");

        public FtpWrapperTests(FtpServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            // The abort flag is static, so a test that aborts would otherwise leave it set for
            // every test that runs after it.
            FTPWrapper._abortProcessing = false;
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Creates the folder if needed and fills the file with random bytes seeded by the size.
        /// The same size therefore always yields the same content.
        /// </summary>
        string Write(string folder, string name, int size)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Gives two originals totalling 8000 bytes in dir/source. Later tests compare downloads
        /// against this same source folder by file name.
        /// </summary>
        string[] Originals()
        {
            string source = Path.Combine(dir, "source");
            return new[] { Write(source, "first.bin", 5000), Write(source, "second.txt", 3000) };
        }

        // The joined files must be the originals, under their names and in their order.
        static void AssertSame(string[] originals, List<KeyValuePair<string, string>> joined)
        {
            // The join result is a list of pairs whose key is the joined file's path and whose
            // value is its original name. Names and contents are checked pairwise in the same
            // order.
            Assert.Equal(originals.Select(Path.GetFileName), joined.Select(kv => kv.Value));
            for (int i = 0; i < originals.Length; i++)
                Assert.Equal(File.ReadAllBytes(originals[i]), File.ReadAllBytes(joined[i].Key));
        }

        // The parts as they arrive: each under its own name in one folder.
        string Deliver(AttachmentFilePathObject[] parts)
        {
            // Each delivery gets a new GUID folder, so calling Deliver twice in one test never
            // mixes parts.
            string target = Path.Combine(dir, "parts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            foreach (AttachmentFilePathObject part in parts)
                File.Copy(part.FilePath, Path.Combine(target, part.FileName));
            return target;
        }

        [Fact]
        public void CreateFolder_MakesTheFolderInTheParent_AndFolderExistFindsIt()
        {
            string name = "made" + id;
            using (FTPWrapper ftp = server.Connect())
            {
                // The folder must be absent at first, which the unique id guarantees on the shared
                // server.
                Assert.False(ftp.FolderExist(name));
                ftp.CreateFolder(name, "");
                Assert.True(ftp.FolderExist(name));
                // Creating an existing folder a second time is expected to succeed without
                // throwing.
                ftp.CreateFolder(name, "");
                ftp.CreateFolder("child", "/" + name);
                // After creating child under /name, the test expects FolderExist to find it by
                // bare name.
                Assert.True(ftp.FolderExist("child"));
                // A missing parent must raise exactly System.Exception, because Assert.Throws
                // matches the exact type and not a subclass.
                Assert.Throws<Exception>(() => ftp.CreateFolder("child", "/missing" + id));
            }
            Assert.True(Directory.Exists(Path.Combine(server.Root, name, "child")));
            // On a wrapper that never connected, CreateFolder is expected to throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => new FTPWrapper().CreateFolder(name, ""));
        }

        [Fact]
        public void UploadFileParts_PutsTheBase64PartsInAFolderOfTheParent()
        {
            string[] files = Originals();
            // Starts empty and is passed by ref, and the method fills it with the id that also
            // names the remote parts folder.
            string multiPartID = "";
            int counted = 0;
            string[] errors;
            using (FTPWrapper ftp = server.Connect())
            {
                ftp.CreateFolder("up" + id, "");
                // The handler records the total part count the wrapper reports, which is later
                // checked against the files actually on the server.
                ftp.FTPFileTotalPartsCountEvent += (source, parts) => counted = parts;
                Assert.True(ftp.UploadFileParts(files, "/up" + id, 1500, ref multiPartID, "key", out errors));
            }
            Assert.Empty(errors);
            string folder = Path.Combine(server.Root, "up" + id, multiPartID);
            Assert.Equal(counted, Directory.GetFiles(folder).Length);
            // With 8000 bytes of input and 1500-byte parts, the upload must produce more than
            // three parts.
            Assert.True(counted > 3);
            List<KeyValuePair<string, string>> joined;
            string error;
            Assert.True(FTPWrapper.JoinFilesFromBase64StringParts(folder, multiPartID, false, out joined, "key", out error), error);
            AssertSame(files, joined);
        }

        [Fact]
        public void SaveFileParts_MovesThePartsIntoALocalFolderNamedByTheID()
        {
            string[] files = Originals();
            string multiPartID = "";
            string[] names, errors;
            // The files are split into 2000-byte parts under dir, with an empty key and the flag
            // false. The out names must be exactly the files found in dir/multiPartID.
            Assert.True(new FTPWrapper().SaveFileParts(files, dir, 2000, ref multiPartID, "", false, out names, out errors));
            Assert.Empty(errors);
            string folder = Path.Combine(dir, multiPartID);
            Assert.Equal(names.OrderBy(n => n), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            List<KeyValuePair<string, string>> joined;
            string error;
            // The join is asked to delete its parts here (true), unlike the keep test below.
            Assert.True(FTPWrapper.JoinFiles(folder, multiPartID, true, out joined, "", out error), error);
            AssertSame(files, joined);
        }

        [Fact]
        public void JoinFiles_NotAskedToDeleteTheParts_KeepsThem()
        {
            string[] files = Originals();
            AttachmentFilePathObject[] parts;
            FTPWrapper.SplitFiles(files, 1000, out parts, id, "");
            string folder = Deliver(parts);
            List<KeyValuePair<string, string>> joined;
            string error;
            Assert.True(FTPWrapper.JoinFiles(folder, id, false, out joined, "", out error), error);
            AssertSame(files, joined);
            // With deletion not requested, every delivered part must still be in the folder after
            // the join.
            Assert.Equal(parts.Length, Directory.GetFiles(folder).Length);
        }

        [Theory]
        [InlineData(false, "")]
        [InlineData(false, "a key")]
        [InlineData(true, "")]
        [InlineData(true, "a key")]
        public void SplitFiles_AndSplitFilesToBase64String_JoinBackToTheFiles(bool base64, string key)
        {
            string[] files = Originals();
            AttachmentFilePathObject[] parts;
            if (base64)
                FTPWrapper.SplitFilesToBase64String(files, 1000, out parts, id, key);
            else
                FTPWrapper.SplitFiles(files, 1000, out parts, id, key);
            // The first part's name ends with the part count minus one: with 9 parts and id abc it
            // is abc_Part_1_8, followed by .txt for Base64 parts or .zip otherwise.
            Assert.Equal(id + "_Part_1_" + (parts.Length - 1) + (base64 ? ".txt" : ".zip"), parts[0].FileName);
            List<KeyValuePair<string, string>> joined;
            string error;
            // Each kind of part is joined by its matching method, using the same key that split
            // it.
            Assert.True(base64 ? FTPWrapper.JoinFilesFromBase64StringParts(Deliver(parts), id, true, out joined, key, out error)
                : FTPWrapper.JoinFiles(Deliver(parts), id, true, out joined, key, out error), error);
            AssertSame(files, joined);
        }

        [Fact]
        public void Join_WithAWrongKey_FailsWithTheDecryptionError()
        {
            string[] files = Originals();
            AttachmentFilePathObject[] parts, textParts;
            FTPWrapper.SplitFiles(files, 1000, out parts, id, "right");
            // The Base64 parts get a different id (suffix t) so both sets of parts can be
            // delivered separately and joined by their own ids.
            FTPWrapper.SplitFilesToBase64String(files, 1000, out textParts, id + "t", "right");
            List<KeyValuePair<string, string>> joined;
            string error;
            Assert.False(FTPWrapper.JoinFiles(Deliver(parts), id, true, out joined, "wrong", out error));
            // A wrong key must make the join return false, with an error containing the
            // cryptographic exception text rather than throwing.
            Assert.Contains("Cryptographic", error);
            Assert.False(FTPWrapper.JoinFilesFromBase64StringParts(Deliver(textParts), id + "t", true, out joined, "wrong", out error));
            Assert.Contains("Cryptographic", error);
            // Joining an id with no parts in the folder must fail with a not found message.
            Assert.False(FTPWrapper.JoinFiles(dir, "missing" + id, true, out joined, "", out error));
            Assert.Contains("not found", error);
        }

        [Fact]
        public void UploadDirectoryFileByFile_SendsTheFolder_AndTheDownloadsFetchIt()
        {
            string local = Path.Combine(dir, "box" + id);
            Directory.CreateDirectory(local);
            foreach (string file in Originals())
                File.Copy(file, Path.Combine(local, Path.GetFileName(file)));
            List<int> sent = new List<int>(), received = new List<int>();
            string error;
            string[] listed;
            using (FTPWrapper ftp = server.Connect())
            {
                // A single handler sorts progress percentages into upload and download lists by
                // the transfer mode.
                ftp.FTPProgressEvent += (mode, percent) => (mode == FileTransferModeType.Upload ? sent : received).Add(percent);
                Assert.True(ftp.UploadDirectoryFileByFile(local, out error), error);
                // After the upload the local folder must be empty, so the sent files are taken out
                // of it.
                Assert.Empty(Directory.GetFiles(local));
                // For two files the upload progress is expected to be exactly 0, 50, 100.
                Assert.Equal(new[] { 0, 50, 100 }, sent);

                // The remote folder carries the local folder's name, box plus the id.
                Assert.True(ftp.GetFilesInDirectory("box" + id, out listed, out error), error);
                Assert.Equal(new[] { "first.bin", "second.txt" }, listed.OrderBy(n => n));
                Assert.False(ftp.GetFilesInDirectory("none" + id, out listed, out error));
                Assert.NotEqual("", error);

                string byFile = Path.Combine(dir, "byfile");
                Directory.CreateDirectory(byFile);
                Assert.True(ftp.DownloadDirectoryFileByFile("box" + id, byFile, out error), error);
                Assert.Equal(100, received.Last());
                // Downloading the two files must report three progress values ending at 100.
                Assert.Equal(3, received.Count);

                string whole = Path.Combine(dir, "whole");
                // The whole-folder download goes to a path the test does not create beforehand.
                Assert.True(ftp.DownloadDirectory("box" + id, whole, out error), error);
                foreach (string name in listed)
                {
                    byte[] original = File.ReadAllBytes(Path.Combine(dir, "source", name));
                    Assert.Equal(original, File.ReadAllBytes(Path.Combine(byFile, name)));
                    Assert.Equal(original, File.ReadAllBytes(Path.Combine(whole, name)));
                }
            }
        }

        [Fact]
        public void DownloadDirectoryFileByFile_StopsWhenAborted()
        {
            string local = Path.Combine(dir, "stop" + id);
            Write(local, "a.bin", 100);
            Write(local, "b.bin", 100);
            string error;
            using (FTPWrapper ftp = server.Connect())
            {
                Assert.True(ftp.UploadDirectoryFileByFile(local, out error), error);
                // The handler is attached only after the upload, so the upload finishes and only
                // the download is aborted, on its first progress report.
                ftp.FTPProgressEvent += (mode, percent) => FTPWrapper.AbortProcessing();
                string target = Path.Combine(dir, "stopped");
                Directory.CreateDirectory(target);
                Assert.False(ftp.DownloadDirectoryFileByFile("stop" + id, target, out error));
                Assert.Equal("Aborted", error);
                // The abort comes after one file has landed, so exactly one file is left in the
                // target.
                Assert.Single(Directory.GetFiles(target));
            }
        }

        [Fact]
        public void UploadDirectory_SendsTheFolderByPlan_AndClearsThePlan()
        {
            string local = Path.Combine(dir, "plan" + id);
            Write(local, "top.bin", 4000);
            // A nested sub folder checks that the folder tree is rebuilt on the server.
            Write(Path.Combine(local, "sub"), "inner.txt", 700);
            string plans = Path.Combine(dir, "plans");
            Directory.CreateDirectory(plans);
            string error;
            using (FTPWrapper ftp = server.Connect())
            {
                Assert.True(ftp.UploadDirectory(local, plans, out error), error);
            }
            // The uploaded tree is expected under a torratia folder in the server root, keeping
            // the local folder name and its sub folder.
            string remote = Path.Combine(server.Root, "torratia", "plan" + id);
            Assert.Equal(4000, new FileInfo(Path.Combine(remote, "top.bin")).Length);
            Assert.Equal(700, new FileInfo(Path.Combine(remote, "sub", "inner.txt")).Length);
            Assert.Empty(Directory.GetFiles(local, "*", SearchOption.AllDirectories));
            // Both the local files and the plan files must be gone once the upload succeeds.
            Assert.Empty(Directory.GetFiles(plans));
        }
    }
}
