/*
 * Covers the email library's helpers. The ZipHelper tests zip and unzip files, byte arrays,
 * streams and strings with and without base64, split and join files, and name temp files under the
 * TorraTia temp folder. The EmailBodyHelper tests split an HTML body into meta tags and body parts
 * and rebuild it. The TorraTiaMailMessage test carries properties through the body and an .eml
 * file. The EmailFilters tests build Persist rows for filters, match items and actions, then match
 * them against one fixed message. Each test gets its own folder, removed on Dispose, and a fixed
 * 10000-byte payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using com.torratia.emaillibrary;
using Xunit;

namespace BackEnd.Tests
{
    public class EmailLibraryTests : IDisposable
    {
        /// <summary>
        /// GetTempPath with a name returns a folder under the TorraTia temp root; WriteData writes
        /// into it without creating it and Dispose deletes it, so the folder exists once returned.
        /// </summary>
        readonly string dir = ZipHelper.GetTempPath("tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Byte i is i*7 mod 251, so values run from 0 to 250 (i = 40 gives 280 mod 251 = 29), and
        /// 10000 bytes span more than two 4096-byte copy buffers.
        /// </summary>
        readonly byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7 % 251)).ToArray();

        public void Dispose()
        {
            // Recursive delete; files the tests put outside dir are removed by those tests
            // themselves.
            Directory.Delete(dir, true);
        }

        string WriteData(string name)
        {
            // Writes the payload under the given name in dir and returns its path.
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        // ---- ZipHelper ----

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ZipFileRenamesTheEntryAndUnZipFileRestoresTheContent(bool useBase64)
        {
            string zip = Path.Combine(dir, "one.zip"), error;
            // The file source.bin is stored under the entry name renamed.bin; the error string
            // doubles as the assertion message.
            Assert.True(ZipHelper.ZipFile(zip, WriteData("source.bin"), "renamed.bin", useBase64, out error), error);

            string unzipped;
            Assert.True(ZipHelper.UnZipFile("renamed.bin", zip, useBase64, out unzipped, out error), error);
            // This overload picks the output path itself: the zip's path with a .dat extension, so
            // one.zip gives one.dat.
            Assert.Equal(Path.Combine(dir, "one.dat"), unzipped);
            Assert.Equal(data, File.ReadAllBytes(unzipped));
            // The overload that takes a target folder is only run on the plain zip.
            if (!useBase64)
            {
                string target = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
                Assert.True(ZipHelper.UnZipFile(zip, "renamed.bin", target, out error), error);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(target, "renamed.bin")));
                // A missing entry gives false and an error naming the entry.
                Assert.False(ZipHelper.UnZipFile(zip, "missing.bin", target, out error));
                Assert.Contains("missing.bin", error);
            }
        }

        [Fact]
        public void ZipFilesProtectsEveryAttachmentWithThePassword()
        {
            string zip = Path.Combine(dir, "attachments.zip"), error;
            File.WriteAllText(Path.Combine(dir, "b.txt"), "second");
            var files = new List<AttachmentFilePathObject> { new AttachmentFilePathObject(WriteData("a.bin"), "a.bin"), new AttachmentFilePathObject(Path.Combine(dir, "b.txt"), "b.txt") };
            // Each attachment in the list is added under its given name and encrypted with
            // "secret".
            Assert.True(ZipHelper.ZipFiles(files, zip, "secret", out error), error);

            // The archive is read back with DotNetZip, independently of ZipHelper.
            using (var archive = Ionic.Zip.ZipFile.Read(zip))
            {
                Assert.Equal(new[] { "a.bin", "b.txt" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n));
                Assert.All(archive.Entries, e => Assert.True(e.UsesEncryption));
                var stream = new MemoryStream();
                // Extracting without the password throws, so the entry is truly encrypted, not
                // only flagged.
                Assert.ThrowsAny<Exception>(() => archive["a.bin"].Extract(new MemoryStream()));
                archive["a.bin"].ExtractWithPassword(stream, "secret");
                Assert.Equal(data, stream.ToArray());
            }
        }

        [Fact]
        public void BuffersStringsAndStreamsZipAndUnzipInMemory()
        {
            string error;
            foreach (bool useBase64 in new[] { false, true })
            {
                // Each mode round-trips the payload through the byte-array overloads and then the
                // stream overloads.
                byte[] zipped = ZipHelper.Zip(data, "m.zip", "entry.bin", useBase64, out error);
                Assert.Equal(data, ZipHelper.UnZip(zipped, "entry.bin", useBase64, out error));
                Stream unzipped = ZipHelper.UnZip(ZipHelper.Zip(new MemoryStream(data), "s.zip", "request.xml", useBase64, out error), "request.xml", useBase64, out error);
                // The stream overload returns a MemoryStream here, so its bytes can be compared
                // directly.
                Assert.Equal(data, ((MemoryStream)unzipped).ToArray());
            }
            // Asking for an entry that is not in the zip gives null and an error naming it.
            Assert.Null(ZipHelper.UnZip(ZipHelper.Zip(data, "m.zip", "entry.bin", false, out error), "other.bin", false, out error));
            Assert.Contains("other.bin", error);

            // The single-argument string pair round-trips Latin text with an accented letter.
            Assert.Equal("caf\u00e9 latin", ZipHelper.UnZip(ZipHelper.Zip("caf\u00e9 latin", out error), out error));
            // Non-Latin characters come back through UnZipToUnicode.
            Assert.Equal("\u65e5\u672c unicode", ZipHelper.UnZipToUnicode(ZipHelper.Zip("\u65e5\u672c unicode", "u.zip", "u.txt", out error), "u.txt", false, out error));

            string zipPath = Path.Combine(dir, "text.zip");
            File.WriteAllBytes(zipPath, ZipHelper.Zip(Encoding.UTF8.GetBytes("utf8 \u00fc"), "t.zip", "t.txt", true, out error));
            // The path overload reads the entry back as text; the UTF-8 bytes decode to the same
            // string, ü included.
            Assert.Equal("utf8 \u00fc", ZipHelper.UnZip(zipPath, "t.txt", true, out error));
        }

        [Fact]
        public void Base64FilesRoundTripAcrossBufferChunks()
        {
            string encoded = Path.Combine(dir, "data.b64"), decoded, error;
            Assert.True(ZipHelper.ToBase64File(encoded, WriteData("data.bin"), "", out error), error);
            // Matching a one-shot Convert.ToBase64String shows the chunked encoder adds no padding
            // or line breaks between chunks.
            Assert.Equal(Convert.ToBase64String(data), File.ReadAllText(encoded));

            Assert.True(ZipHelper.FromBase64File(encoded, out decoded, out error), error);
            // The decoded file's path comes back in decoded; for data.b64 it is data.bin in the
            // same folder.
            Assert.Equal(Path.Combine(dir, "data.bin"), decoded);
            Assert.Equal(data, File.ReadAllBytes(decoded));
            Assert.Equal("text", ZipHelper.FromBase64(ZipHelper.ToBase64("text", out error), out error));
            // The string base64 pair round-trips text with non-ASCII characters.
            Assert.Equal("caf\u00e9 \u65e5", ZipHelper.FromBase64(ZipHelper.ToBase64("caf\u00e9 \u65e5", out error), out error));
        }

        [Fact]
        public void FilePartsCopiedOutAreJoinedBackIntoTheSameFile()
        {
            string source = WriteData("whole.bin"), joined = Path.Combine(dir, "joined.bin"), error;
            // 4096 ends on the copy buffer's boundary, the last part runs past the end of the file.
            int[] lengths = { 4096, 3000, 5000 };
            // Start offsets run 0, 4096, 7096; the last part asks for 5000 bytes but only 10000 -
            // 7096 = 2904 remain.
            int start = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                string part = Path.Combine(dir, "part" + i);
                Assert.True(ZipHelper.CopyFilePartFromFile(part, source, start, lengths[i], out error), error);
                // Each part is as long as asked, cut short at the end of the file: 4096, 3000,
                // then 2904 bytes.
                Assert.Equal(Math.Min(lengths[i], data.Length - start), new FileInfo(part).Length);
                // Appends the part to joined; on the first pass joined does not exist yet, so the
                // call creates it.
                Assert.True(ZipHelper.ConcatenateFiles(joined, part, out error), error);
                start += lengths[i];
            }
            Assert.Equal(data, File.ReadAllBytes(joined));

            string text = Path.Combine(dir, "text.txt"), more = Path.Combine(dir, "more.txt");
            File.WriteAllText(text, "one ");
            File.WriteAllText(more, "two");
            // Appends the second text file to the first in place, giving "one two".
            Assert.True(ZipHelper.ConcatenateTextFiles(text, more, out error), error);
            Assert.Equal("one two", File.ReadAllText(text));
        }

        [Fact]
        public void TempPathsAndNamesLieUnderTheTorraTiaTempFolder()
        {
            string root = ZipHelper.GetTempPath(), error, file;
            // The root is the system temp path plus TorraTia.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "TorraTia"), root);
            Assert.Equal(root, Path.GetDirectoryName(dir));
            // With a folder, a name and an extension, the file goes into that subfolder of the
            // root, and a missing dot is added before the extension.
            Assert.Equal(Path.Combine(dir, "p.ext"), ZipHelper.GetTempFileName(Path.GetFileName(dir), "p", "ext"));
            // A leading dot on the extension is not doubled.
            Assert.Equal(Path.Combine(root, "p.ext"), ZipHelper.GetTempFileName("p", ".ext"));
            string name = ZipHelper.GetTempFileName("dat");
            // The one-argument form names the file with 32 lowercase hex digits plus the given
            // extension.
            Assert.Matches("^[0-9a-f]{32}\\.dat$", Path.GetFileName(name));

            string similar = ZipHelper.GetTempFileNameOrSimilar(Path.GetFileName(dir) + ".txt");
            // A free name comes back unchanged, placed under the root.
            Assert.Equal(dir + ".txt", similar);
            File.WriteAllText(similar, "");
            File.WriteAllText(dir + "_1.txt", "");
            // With name.txt and name_1.txt both taken, the next free number, _2, is inserted
            // before the extension.
            Assert.Equal(dir + "_2.txt", ZipHelper.GetTempFileNameOrSimilar(Path.GetFileName(dir) + ".txt"));
            // These files lie beside dir, not in it, so the test deletes them itself.
            File.Delete(similar);
            File.Delete(dir + "_1.txt");
            File.WriteAllText(dir + "x", "");
            // With no extension the number goes at the end: x becomes x_1.
            Assert.Equal(dir + "x_1", ZipHelper.GetTempFileNameOrSimilar(Path.GetFileName(dir) + "x"));
            File.Delete(dir + "x");

            byte[] read;
            // BufferToFile picks the file path itself and returns it; Dispose removes only dir, so
            // the file is deleted here.
            Assert.True(ZipHelper.BufferToFile(data, out file, out error), error);
            Assert.True(ZipHelper.FileToBuffer(file, out read, out error), error);
            Assert.Equal(data, read);
            File.Delete(file);
        }

        // ---- EmailBodyHelper ----

        const string Html = "<html><head><title>t</title><meta name=\"TorraTia\" content=\"a b\"></head>"
            + "<body>text before<div id=\"sig\">signature</div><div id=main>main part</div></body></html>";

        [Fact]
        public void BodyHelperTakesHtmlApartEditsPartsAndRebuildsIt()
        {
            string error;
            var helper = new EmailBodyHelper();
            // Two documents are given, an earlier one first; only the later one survives, as the
            // last check shows.
            helper.Dissassemble("<html><body>older copy</body></html>" + Html, out error);
            Assert.Equal("", error);
            // Meta tag names match regardless of case.
            Assert.True(helper.HasMetaTag("torratia"));
            Assert.Equal("a b", helper.GetMetaTagValue("TorraTia"));
            // title is a head element, not a meta tag.
            Assert.False(helper.HasMetaTag("title"));
            // A part is returned exactly as written, with its unquoted id kept.
            Assert.Equal("<div id=main>main part</div>", helper.FindBodyPartByID("main"));
            // Loose text before the first div becomes a part with the ID ORIGINAL.
            Assert.Equal("text before", helper.FindBodyPartByID("ORIGINAL"));

            // Index 0 puts the new part ahead of ORIGINAL.
            helper.InsertBodyPart(0, "notice", "<b>notice</b>");
            // The ID sig is already present; afterwards only one sig part remains, holding the new
            // text.
            helper.AddBodyPart("sig", "<div id=\"sig\">new signature</div>");
            helper.RemoveBodyPart("main");
            // Returns true because the tag exists.
            Assert.True(helper.SetMetaTagValue("TorraTia", "x"));

            // Each tag and part ends with a carriage return; a part added with bare content gets a
            // <div id=name> wrapper, text given with its own div is written verbatim, and the meta
            // tag is rewritten with an unquoted name and quoted content.
            Assert.Equal("<html>\r<head>\r<title>\r</title>\r<meta name=TorraTia content=\"x\">\r</head>\r<body>\r"
                + "<div id=notice>\r<b>notice</b>\r</div>\r<div id=ORIGINAL>\rtext before\r</div>\r"
                + "<div id=\"sig\">new signature</div>\r</body>\r</html>\r", helper.ToString());
            Assert.DoesNotContain("older copy", helper.ToString());
        }

        [Fact]
        public void BodyHelperKeepsNestedDivsWholeAndEveryDivWithoutAnID()
        {
            string error;
            var helper = new EmailBodyHelper();
            // A div nested inside an id'd div, followed by two divs with no id.
            helper.Dissassemble("<html><head></head><body><div id=outer>a<div>b</div>c</div><div>one</div><div>two</div></body></html>", out error);
            Assert.Equal("", error);
            // The inner div stays inside its outer part instead of ending it early.
            Assert.Equal("<div id=outer>a<div>b</div>c</div>", helper.FindBodyPartByID("outer"));
            // With no loose text there is no ORIGINAL part.
            Assert.Null(helper.FindBodyPartByID("ORIGINAL"));
            // The divs without an id are kept in order, and the empty head is still written.
            Assert.Equal("<html>\r<head>\r</head>\r<body>\r<div id=outer>a<div>b</div>c</div>\r<div>one</div>\r<div>two</div>\r</body>\r</html>\r", helper.ToString());
        }

        [Fact]
        public void MessagePropertiesWrittenToTheBodySurviveSavingAndLoading()
        {
            // The HTML body is the Html constant, so it carries the TorraTia meta tag.
            var message = new TorraTiaMailMessage("from@example.com", "to@example.com", "Subject", "plain", Html);
            message.HeaderData = "Report:MultiPart:guid_1_2";
            message.ClientID = "client";
            message.RequestTypes = "put";
            message.AddDataAttachment("a.pdf", data);
            // Writes HeaderData, ClientID and RequestTypes into the body so they travel with the
            // saved message.
            message.WriteBodyToBase();
            string eml = Path.Combine(dir, "m.eml");
            message.SaveEml(eml);

            var loaded = new TorraTiaMailMessage();
            loaded.LoadEml(eml);
            string error;
            // A fresh message loaded from the file gets these properties back only through
            // BodyToProperties.
            loaded.BodyToProperties(out error);
            Assert.Equal("", error);
            Assert.Equal(new[] { "Report:MultiPart:guid_1_2", "client", "put" }, new[] { loaded.HeaderData, loaded.ClientID, loaded.RequestTypes });
            Assert.Equal(new[] { "from@example.com", "to@example.com", "Subject", "a.pdf", "application/pdf" },
                new[] { loaded.From, loaded.GetTo(0), loaded.Subject, loaded.GetAttachmentFilename(0), loaded.GetAttachmentContentType(0) });
            Assert.Equal(data, loaded.GetAttachmentData(0));
            Assert.Contains("main part", loaded.GetHtmlBody());

            // The forward drops the To recipients but keeps the attachment and the body, so
            // ClientID can be read back from it again.
            var copy = new TorraTiaMailMessage(loaded.CreateForward());
            Assert.Equal(0, copy.NumTo);
            Assert.Equal(1, copy.NumAttachments);
            copy.BodyToProperties(out error);
            Assert.Equal("client", copy.ClientID);
        }

        // ---- EmailFilters ----

        static Persist NewPersist()
        {
            // Two account rows, so the filters can refer to account IDs 1 and 2.
            var persist = new Persist();
            persist.EmailAccounts.Rows.Add(persist.EmailAccounts.NewRow());
            persist.EmailAccounts.Rows.Add(persist.EmailAccounts.NewRow());
            return persist;
        }

        /// <summary>
        /// items is read in threes, field then comparison then value, one FilterMatchChoices row
        /// per triple; a length not divisible by three throws IndexOutOfRangeException.
        /// </summary>
        static int AddFilter(Persist persist, FilterMatchConditionType condition, int sortOrder = 0, bool enabled = true, int accountID = 1, params object[] items)
        {
            var filter = persist.Filters.NewRow();
            filter["EmailAccountID"] = accountID;
            // Names follow the sort order, so filter0, filter1 and filter2 reveal the order
            // filters load in.
            filter["FilterName"] = "filter" + sortOrder;
            filter["Enabled"] = enabled;
            filter["FilterMatchCondition"] = (int)condition;
            filter["SortOrder"] = sortOrder;
            persist.Filters.Rows.Add(filter);
            // The ID is read after the row is added, once the table has assigned it.
            int id = (int)filter["ID"];
            for (int i = 0; i < items.Length; i += 3)
                persist.FilterMatchChoices.Rows.Add(null, id, (int)items[i], (int)items[i + 1], items[i + 2]);
            return id;
        }

        static TorraTiaMailMessage Message()
        {
            // The fixed message every filter case checks: mixed-case From, one To, one CC, a date,
            // High priority and one PDF attachment.
            var message = new TorraTiaMailMessage("Boss@Corp.com", "me@corp.com", "Quarterly Report", "text", null);
            message.AddCC("team@corp.com", "team@corp.com");
            message.EmailDate = new DateTime(2020, 1, 15, 12, 0, 0);
            message.Priority = MailPriority.High;
            message.AddDataAttachment("report.pdf", new byte[] { 1 });
            return message;
        }

        static bool Matches(FilterMatchConditionType condition, params object[] items)
        {
            Persist persist = NewPersist();
            AddFilter(persist, condition, 0, true, 1, items);
            // One filter on account 1 holding the given items, matched against a fresh copy of the
            // message.
            return new EmailFilters(persist, 1).MatchFound(Message());
        }

        /// <summary>
        /// Worked cases: text comparisons ignore case, so "REPORT" is found in Quarterly Report; a
        /// Date _is_ at 01:00 matches a message sent at 12:00 the same day; MailPriority.High is 2,
        /// so it is 2, above 1 and not below 1; a message from 2020 is more than 30 days old.
        /// </summary>
        [Theory]
        [InlineData(FilterListEnum.Subject, ComparisonEnum.contains, "REPORT", true)]
        [InlineData(FilterListEnum.Subject, ComparisonEnum.begins_with, "report", false)]
        [InlineData(FilterListEnum.From, ComparisonEnum._is_, "boss@corp.com", true)]
        [InlineData(FilterListEnum.From, ComparisonEnum.is_not, "boss@corp.com", false)]
        [InlineData(FilterListEnum.To, ComparisonEnum.ends_with, "corp.com", true)]
        [InlineData(FilterListEnum.To, ComparisonEnum.does_not_contain, "me@", false)]
        [InlineData(FilterListEnum.CC, ComparisonEnum.begins_with, "team", true)]
        [InlineData(FilterListEnum.CC, ComparisonEnum._is_, "me@corp.com", false)]
        [InlineData(FilterListEnum.To_or_CC, ComparisonEnum.contains, "@corp.com", true)]
        [InlineData(FilterListEnum.To_or_CC, ComparisonEnum.contains, "team", true)]
        [InlineData(FilterListEnum.To_or_CC, ComparisonEnum.does_not_contain, "team", false)]
        [InlineData(FilterListEnum.To_or_CC, ComparisonEnum.does_not_contain, "boss", true)]
        [InlineData(FilterListEnum.Date, ComparisonEnum.is_after, "2020-01-10", true)]
        [InlineData(FilterListEnum.Date, ComparisonEnum.is_before, "2020-01-10", false)]
        [InlineData(FilterListEnum.Date, ComparisonEnum._is_, "2020-01-15 01:00", true)]
        [InlineData(FilterListEnum.Date, ComparisonEnum._is_, "2020-01-16", false)]
        [InlineData(FilterListEnum.Date, ComparisonEnum.is_before, "2020-01-16", true)]
        [InlineData(FilterListEnum.Age_In_Days, ComparisonEnum.is_greater_than, "30", true)]
        [InlineData(FilterListEnum.Age_In_Days, ComparisonEnum.is_less_than, "30", false)]
        [InlineData(FilterListEnum.Size, ComparisonEnum.is_greater_than, "100", true)]
        [InlineData(FilterListEnum.Size, ComparisonEnum.is_less_than, "100", false)]
        [InlineData(FilterListEnum.AttachmentName, ComparisonEnum.ends_with, ".PDF", true)]
        [InlineData(FilterListEnum.AttachmentName, ComparisonEnum._is_, "other.pdf", false)]
        [InlineData(FilterListEnum.AttachmentContentType, ComparisonEnum._is_, "Application/PDF", true)]
        [InlineData(FilterListEnum.AttachmentContentType, ComparisonEnum.is_not, "application/pdf", false)]
        [InlineData(FilterListEnum.Priority, ComparisonEnum._is_, "2", true)]
        [InlineData(FilterListEnum.Priority, ComparisonEnum.is_higher_than, "1", true)]
        [InlineData(FilterListEnum.Priority, ComparisonEnum.is_lower_than, "1", false)]
        public void EachFieldMatchesUnderItsOperators(FilterListEnum field, ComparisonEnum comparison, string value, bool expected)
        {
            // Each case is a single-item filter under MatchAllConditions.
            Assert.Equal(expected, Matches(FilterMatchConditionType.MatchAllConditions, field, comparison, value));
        }

        [Fact]
        public void MatchConditionsCombineTheItemsOfAFilter()
        {
            object[] failThenMatch = { FilterListEnum.From, ComparisonEnum.contains, "nobody", FilterListEnum.Subject, ComparisonEnum.contains, "report" };
            object[] bothMatch = { FilterListEnum.From, ComparisonEnum.contains, "boss", FilterListEnum.Subject, ComparisonEnum.contains, "report" };
            // MatchAny needs only one passing item, so the subject match is enough after the From
            // item fails.
            Assert.True(Matches(FilterMatchConditionType.MatchAny, failThenMatch));
            Assert.False(Matches(FilterMatchConditionType.MatchAllConditions, failThenMatch));
            Assert.True(Matches(FilterMatchConditionType.MatchAllConditions, bothMatch));
            // MatchAllConditions with no items matches nothing.
            Assert.False(Matches(FilterMatchConditionType.MatchAllConditions));
            // MatchAllMessages ignores its failing item.
            Assert.True(Matches(FilterMatchConditionType.MatchAllMessages, FilterListEnum.From, ComparisonEnum.contains, "nobody"));
            // The Status field is rejected by throwing exactly System.Exception.
            Assert.Throws<Exception>(() => Matches(FilterMatchConditionType.MatchAny, FilterListEnum.Status, ComparisonEnum._is_, "1"));
        }

        [Fact]
        public void FiltersLoadFromPersistXmlForOneAccountInSortOrder()
        {
            Persist persist = NewPersist();
            AddFilter(persist, FilterMatchConditionType.MatchAny, 2, true, 1, FilterListEnum.Subject, ComparisonEnum.contains, "report");
            AddFilter(persist, FilterMatchConditionType.MatchAny, 1, true, 1, FilterListEnum.AttachmentName, ComparisonEnum.contains, "pdf");
            // A disabled filter with sort order 0 and no items; the action row below belongs to
            // it.
            int disabled = AddFilter(persist, FilterMatchConditionType.MatchAllMessages, 0, false);
            // Also sort order 0, but on account 2, so it is not loaded for account 1.
            AddFilter(persist, FilterMatchConditionType.MatchAllMessages, 0, true, 2);
            persist.ActionMatchChoices.Rows.Add(null, disabled, (int)ActionValues.ActionListEnum.Save, FilterValues.NoActionTargetID, "c:\\x");
            string xml = Path.Combine(dir, "persist.xml");
            // The dataset goes through XML and back, and the filters are built from the copy.
            persist.WriteXml(xml);
            var read = new Persist();
            read.ReadXml(xml);
            Assert.Equal(1, read.EmailAccounts.FindByID(1).ID);

            EmailFilters filters = new EmailFilters(read, 1);
            // Loading keeps the disabled filter and orders by SortOrder, not by insertion.
            Assert.Equal(new[] { "filter0", "filter1", "filter2" }, filters.Select(f => f.FilterName));
            Assert.Equal(FilterValues.NoActionTargetID, filters[0].UserSelectedActionItems.Single().actionTargetID);
            // The AttachmentName item means the set needs more than headers.
            Assert.False(filters.HeaderFiltersOnly);
            EmailFilters matched;
            Assert.True(filters.MatchFound(Message(), out matched));
            // The disabled filter is skipped in matching even though MatchAllMessages would match;
            // filter1 and filter2 match and come back in load order.
            Assert.Equal(new[] { "filter1", "filter2" }, matched.Select(f => f.FilterName));
            filters.RemoveAt(1);
            // Removing the attachment filter leaves only header items.
            Assert.True(filters.HeaderFiltersOnly);
            // No filters belong to account 3, so the set is empty.
            Assert.Empty(new EmailFilters(read, 3));
        }

        [Fact]
        public void MoveFilterTakesFileTransferTicketsWhateverItsItems()
        {
            Persist persist = NewPersist();
            int id = AddFilter(persist, FilterMatchConditionType.MatchAllConditions, 0, true, 1, FilterListEnum.From, ComparisonEnum.contains, "nobody");
            // The action row moves to an action item, with an empty target and value.
            persist.ActionMatchChoices.Rows.Add(null, id, (int)ActionValues.ActionListEnum.MoveToActionItem, "", "");
            var filters = new EmailFilters(persist, 1);
            TorraTiaMailMessage ticket = Message();
            // The From item fails, so an ordinary message does not match.
            Assert.False(filters.MatchFound(ticket));
            ticket.HeaderData = Constants.OutlookFileTransferSubject;
            ticket.WriteBodyToBase();
            // HeaderData is written into the body and then cleared on the object, so the match
            // below comes from what the body carries.
            ticket.HeaderData = "";
            // With the file-transfer marker in the body, the move filter matches though its From
            // item still fails.
            Assert.True(filters.MatchFound(ticket));
        }
    }
}
