// Stand-in for the Chilkat library's Zip and ZipEntry: creates, reads, writes and extracts zip
// archives (optionally password protected) by handing on to DotNetZip. It has no licensing of its
// own, so UnlockComponent always succeeds.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using IonicEntry = Ionic.Zip.ZipEntry;

namespace Chilkat
{
    public class Zip
    {
        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs args);
        public delegate void WriteZipPercentDoneEventHandler(object sender, WriteZipPercentDoneEventArgs args);
        public delegate void UnzipPercentDoneEventHandler(object sender, UnzipPercentDoneEventArgs args);

        public event AbortCheckEventHandler OnAbortCheck;
        public event WriteZipPercentDoneEventHandler OnWriteZipPercentDone;
        public event UnzipPercentDoneEventHandler OnUnzipPercentDone;

        ZipFile _zip;
        string _fileName;
        string _password = "";

        public bool EnableEvents { get; set; }
        public string TempDir { get; set; }
        /// <summary>
        /// Unlike Chilkat, whose LastErrorXml describes the last call in detail, this stub holds
        /// only an error element with the exception's message after a failure, and an empty string
        /// after a success.
        /// </summary>
        public string LastErrorXml { get; private set; } = "";

        /// <summary>New entries are encrypted with the password given to SetPassword.</summary>
        public bool PasswordProtect { get; set; }

        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }

        public void SetPassword(string password)
        {
            _password = password ?? "";
        }

        public bool NewZip(string zipFileName)
        {
            CloseZip();
            _fileName = zipFileName;
            _zip = new ZipFile(Encoding.UTF8);
            return true;
        }

        public bool OpenZip(string zipFileName)
        {
            return Try(() => { CloseZip(); _fileName = zipFileName; Opened(ZipFile.Read(zipFileName)); });
        }

        public bool OpenFromMemory(byte[] data)
        {
            return Try(() => { CloseZip(); Opened(ZipFile.Read(new MemoryStream(data))); });
        }

        void Opened(ZipFile zip)
        {
            _zip = zip;
            _zip.ExtractProgress += ExtractProgress;
        }

        void ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (!EnableEvents || e.EventType != ZipProgressEventType.Extracting_EntryBytesWritten)
                return;
            if (OnUnzipPercentDone != null && e.TotalBytesToTransfer > 0)
                OnUnzipPercentDone(this, new UnzipPercentDoneEventArgs((int)(e.BytesTransferred * 100 / e.TotalBytesToTransfer)));
            e.Cancel = AbortRequested();
        }

        public void CloseZip()
        {
            if (_zip != null)
                _zip.Dispose();
            _zip = null;
        }

        public int NumEntries
        {
            get { return _zip == null ? 0 : _zip.Count; }
        }

        public ZipEntry GetEntryByIndex(int index)
        {
            if (_zip == null || index < 0 || index >= _zip.Count)
                return null;
            return new ZipEntry(this, _zip.Entries.ElementAt(index));
        }

        public ZipEntry GetEntryByName(string entryName)
        {
            IonicEntry entry = _zip == null ? null : _zip[entryName];
            return entry == null ? null : new ZipEntry(this, entry);
        }

        public bool AppendOneFileOrDir(string path, bool recurse)
        {
            return Try(() =>
            {
                if (Directory.Exists(path))
                    Protect(_zip.AddDirectory(path, Path.GetFileName(path)));
                else
                    Protect(_zip.AddFile(path, ""));
            });
        }

        public bool AppendString(string entryName, string text)
        {
            return AppendData(entryName, Encoding.UTF8.GetBytes(text));
        }

        public bool AppendString2(string entryName, string text, string charset)
        {
            return Try(() => AppendData(entryName, Encoding.GetEncoding(charset).GetBytes(text)));
        }

        /// <summary>Stores the text as UTF-16 with its byte order mark.</summary>
        public bool AppendUnicode(string entryName, string text)
        {
            return AppendData(entryName, Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray());
        }

        public bool AppendData(string entryName, byte[] data)
        {
            return Try(() => Protect(_zip.AddEntry(entryName, data)));
        }

        public bool WriteZipAndClose()
        {
            bool ok = Try(() => { Prepare(); _zip.Save(_fileName); });
            CloseZip();
            return ok;
        }

        public byte[] WriteToMemory()
        {
            MemoryStream stream = new MemoryStream();
            return Try(() => { Prepare(); _zip.Save(stream); }) ? stream.ToArray() : null;
        }

        void Protect(IonicEntry entry)
        {
            if (PasswordProtect && _password.Length > 0)
            {
                entry.Password = _password;
                entry.Encryption = EncryptionAlgorithm.PkzipWeak;
            }
        }

        void Prepare()
        {
            if (!string.IsNullOrEmpty(TempDir) && Directory.Exists(TempDir))
                _zip.TempFileFolder = TempDir;
            _zip.SaveProgress -= SaveProgress;
            _zip.SaveProgress += SaveProgress;
        }

        void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (!EnableEvents || e.EventType != ZipProgressEventType.Saving_AfterWriteEntry)
                return;
            if (OnWriteZipPercentDone != null && e.EntriesTotal > 0)
                OnWriteZipPercentDone(this, new WriteZipPercentDoneEventArgs(e.EntriesSaved * 100 / e.EntriesTotal));
            e.Cancel = AbortRequested();
        }

        bool AbortRequested()
        {
            if (!EnableEvents || OnAbortCheck == null)
                return false;
            AbortCheckEventArgs args = new AbortCheckEventArgs();
            OnAbortCheck(this, args);
            return args.Abort;
        }

        internal string Password
        {
            get { return _password; }
        }

        internal bool Try(Action action)
        {
            try
            {
                action();
                LastErrorXml = "";
                return true;
            }
            catch (Exception ex)
            {
                LastErrorXml = "<error>" + System.Security.SecurityElement.Escape(ex.Message) + "</error>";
                return false;
            }
        }
    }

    public class ZipEntry
    {
        readonly Zip _owner;
        readonly IonicEntry _entry;

        internal ZipEntry(Zip owner, IonicEntry entry)
        {
            _owner = owner;
            _entry = entry;
        }

        public string FileName
        {
            get { return _entry.FileName; }
            set { _entry.FileName = value; }
        }

        public string LastErrorXml
        {
            get { return _owner.LastErrorXml; }
        }

        /// <summary>Extracts the entry under dirPath, replacing a file that is already there.</summary>
        public bool Extract(string dirPath)
        {
            return _owner.Try(() =>
            {
                _entry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                if (_entry.UsesEncryption)
                    _entry.ExtractWithPassword(dirPath, _owner.Password);
                else
                    _entry.Extract(dirPath);
            });
        }

        public byte[] Inflate()
        {
            MemoryStream stream = new MemoryStream();
            bool ok = _owner.Try(() =>
            {
                if (_entry.UsesEncryption)
                    _entry.ExtractWithPassword(stream, _owner.Password);
                else
                    _entry.Extract(stream);
            });
            return ok ? stream.ToArray() : null;
        }

        /// <summary>Text in UTF-8, or in the encoding its byte order mark names.</summary>
        public string InflateToString2()
        {
            byte[] data = Inflate();
            if (data == null)
                return null;
            using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        public string InflateToString3(string charset)
        {
            byte[] data = Inflate();
            try
            {
                return data == null ? null : Encoding.GetEncoding(charset).GetString(data);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
