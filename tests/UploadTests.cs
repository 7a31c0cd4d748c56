/*
 * Checks the service connector's upload against a fresh repository, reading back what it stored
 * from the repository's XML entries. Each test uploads generated text or TIFF files with field
 * strings, then asserts on the result lines and on the stored Page, Field, Tag and Link elements.
 * Document ids continue after the seeded entries (Letters is 4), so the first document in an empty
 * test gets 6. Later tests target that id directly for append, prepend and replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// The service connector's upload, run by the example host's runner; what it stored is read from the repository's file.
    /// </summary>
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// A new repository per test keeps ids predictable. Expectations such as document 6 or 8
        /// depend on no earlier uploads.
        /// </summary>
        private readonly TestRepository _repository = new TestRepository();

        public UploadTests()
        {
            _repository.Join(typeof(Service.Connector));
        }

        public void Dispose()
        {
            _repository.Dispose();
        }

        /// <summary>
        /// Counts image pages only. An electronic file's content lives elsewhere, so such an entry
        /// can report zero.
        /// </summary>
        private static int Pages(XElement entry)
        {
            return entry.Elements("Page").Count();
        }

        [Fact]
        public void Upload_IntoAFolderPath_CreatesTheMissingFolders()
        {
            // Invoices exists but 2025 and March do not. The two created folders take ids before
            // the document, which is why its id is 8 rather than 6.
            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 8 | ProviderDocumentIDReference" },
                _repository.Upload(_repository.MakeTiff("scan.tif", "ONE", "TWO"), @"Parent Folder/Document=\Invoices\2025\March"));

            Assert.Equal(2, Pages(_repository.StoredEntry(@"\Invoices\2025\March\scan")));
        }

        [Fact]
        public void Upload_IntoAParentEntryId_NamesTheDocument()
        {
            // Entry 4 is Letters. Document Name replaces the file's own name, so the entry is
            // stored as Letter 1, not scan.
            Assert.Contains("result: Success", _repository.Upload(_repository.MakeTiff("scan.tif", "ONE"), "Parent Entry ID=4", "Document Name=Letter 1"));

            Assert.Equal(1, Pages(_repository.StoredEntry(@"\Letters\Letter 1")));
        }

        [Fact]
        public void Upload_WithTemplateTagsLinkAndVolume_StoresThem()
        {
            // The target document has to exist first so Link To can resolve its path to an id.
            _repository.Upload(_repository.MakeText("target.txt", "x"), @"Parent Folder/Document=\Letters", "Is Electronic File=Yes");

            Assert.Contains("result: Success", _repository.Upload(_repository.MakeTiff("inv.tif", "INVOICE"), @"Parent Folder/Document=\Invoices", "Template=Invoice",
                "--custom Invoice Number=1001", "--custom Customer Code=ABC-123", "--custom Status=Paid", "--custom Notes:String=first || second",
                "Tags=Reviewed", "Link Type=Attachment", @"Link To=\Letters\target", "Volume=DEFAULTVOL"));

            var entry = _repository.StoredEntry(@"\Invoices\inv");
            // Single throws if the field is missing or stored twice, so each lookup also checks
            // that the field appears exactly once.
            Func<string, string[]> values = name => entry.Elements("Field").Single(f => (string)f.Attribute("Name") == name).Elements("Value").Select(v => v.Value).ToArray();
            Assert.Equal("Invoice", (string)entry.Attribute("Template"));
            Assert.Equal(new[] { "1001" }, values("Invoice Number"));
            // The ":String" suffix is not kept in the stored field name. The " || " separator
            // splits one argument into two Value elements.
            Assert.Equal(new[] { "first", "second" }, values("Notes"));
            Assert.Equal("Reviewed", (string)entry.Element("Tag").Attribute("Name"));
            // The link is stored by the target's id, not its path, so the expectation reads the id
            // from the target entry.
            Assert.Equal((string)_repository.StoredEntry(@"\Letters\target").Attribute("Id"), (string)entry.Element("Link").Attribute("Target"));
        }

        [Fact]
        public void Upload_OfTheSameNameAgain_MakesANewVersionOrIsAutoRenamed()
        {
            var file = _repository.MakeTiff("scan.tif", "ONE");
            _repository.Upload(file, @"Parent Folder/Document=\Letters");

            // Uploading the same name again keeps id 6 and marks the entry version-controlled
            // instead of creating a second document.
            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 6 | ProviderDocumentIDReference" }, _repository.Upload(file, @"Parent Folder/Document=\Letters"));
            Assert.Equal("true", (string)_repository.StoredEntry(@"\Letters\scan").Attribute("VersionControlled"));

            // Auto Rename makes a separate document, id 7, named scan (2).
            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 7 | ProviderDocumentIDReference" },
                _repository.Upload(file, @"Parent Folder/Document=\Letters", "--set NamingConflictAction=Auto Rename"));
            Assert.NotNull(_repository.StoredEntry(@"\Letters\scan (2)"));

            // An unknown conflict action is reported as EntityNotFound rather than as a settings
            // error.
            Assert.Equal(new[] { "result: EntityNotFound", "message: Naming conflict action name 'Keep Both' is not valid" },
                _repository.Upload(file, @"Parent Folder/Document=\Letters", "--set NamingConflictAction=Keep Both"));
        }

        [Fact]
        public void Upload_ToAppendPrependOrReplace_ChangesTheImageDocumentsPages()
        {
            _repository.Upload(_repository.MakeTiff("doc.tif", "ONE", "TWO"), @"Parent Folder/Document=\Letters");
            var extra = _repository.MakeTiff("extra.tif", "EXTRA");

            // Pages add up step by step: two to start, three after the append, four after the
            // prepend. The prepend finds the document through its folder and Document Name rather
            // than an id.
            Assert.Contains("result: Success", _repository.Upload(extra, "Document To Append To=6"));
            Assert.Contains("result: Success", _repository.Upload(extra, @"Document To Prepend To=\Letters", "Document Name=doc"));
            Assert.Equal(4, Pages(_repository.StoredEntry(@"\Letters\doc")));

            // Replace discards all four pages and leaves only the single uploaded page.
            Assert.Contains("result: Success", _repository.Upload(extra, "Document To Replace=6"));
            Assert.Equal(1, Pages(_repository.StoredEntry(@"\Letters\doc")));
        }

        [Fact]
        public void Upload_ToAppendOrPrepend_MergesAnElectronicTiffThroughTheHostsTools()
        {
            _repository.Upload(_repository.MakeTiff("doc.tif", "ONE"), @"Parent Folder/Document=\Letters", "Is Electronic File=Yes");
            var out_folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_repository.Files, "out")).FullName;

            // An electronic TIFF is merged as a file: one page, then three after the append, then
            // four after the prepend.
            Assert.Contains("result: Success", _repository.Upload(_repository.MakeTiff("two.tif", "TWO", "THREE"), "Document To Append To=6", "Is Electronic File=Yes"));
            Assert.Contains("result: Success", _repository.Upload(_repository.MakeTiff("zero.tif", "ZERO"), "Document To Prepend To=6", "Is Electronic File=Yes"));
            // Joining the lines lets the check find the message wherever it appears. A text file
            // cannot be prepended to a TIFF, so the upload fails.
            Assert.Contains("message: Prepend pages to file", string.Join("\n", _repository.Upload(_repository.MakeText("no.txt", "not an image"), "Document To Prepend To=6", "Is Electronic File=Yes")));

            _repository.Run("download", @"\Letters\doc", out_folder);
            using (var image = System.Drawing.Image.FromFile(System.IO.Path.Combine(out_folder, "doc.tif")))
                Assert.Equal(4, image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page));
            // The merged content is the electronic file, so the entry holds no Page elements even
            // though the download has four frames.
            Assert.Equal(0, Pages(_repository.StoredEntry(@"\Letters\doc")));
        }

        [Fact]
        public void Upload_WithGenerateSearchableText_MakesTheTextFoundByATextSearch()
        {
            Assert.Contains("result: Success", _repository.Upload(_repository.MakeTiff("report.tif", "QUARTERLY ZEBRA REPORT"), @"Parent Folder/Document=\Letters",
                "Generate Searchable Text=Yes", "--set OCR Performance=Accuracy"));

            // The word is matched without regard to case, so "zebra" finds the text recognised
            // from "QUARTERLY ZEBRA REPORT".
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID", @"found: Id=6 | Name=report | FullPath=\Letters\report | EntryType=document" },
                _repository.Run("search", "Documents", "AND", "Text", "Contains", "zebra"));
        }

        [Fact]
        public void Upload_WithAMistakeTheCodeChecks_FailsWithItsMessage()
        {
            var file = _repository.MakeTiff("scan.tif", "ONE");

            // The Customer Code format is checked before anything is stored, and a lowercase value
            // is rejected.
            Assert.Equal(new[] { "result: EntityNotFound", "message: Customer Code must look like ABC-123" },
                _repository.Upload(file, @"Parent Folder/Document=\Letters", "Template=Invoice", "--custom Customer Code=abc"));
            // The second value after the separator is empty, and the upload fails with the
            // required-fields message.
            Assert.Contains("message: One or more required fields in the selected template have not been filled in.", string.Join("\n", _repository.Upload(file, @"Parent Folder/Document=\Letters", "Template=Invoice", "--custom Invoice Number=7 || ")));
            // The repository's own errors are passed through under an "Upload document failed:"
            // prefix.
            Assert.Equal(new[] { "result: EntityNotFound", "message: Upload document failed: Volume 'ARCHIVE' is read-only." },
                _repository.Upload(file, @"Parent Folder/Document=\Letters", "Volume=ARCHIVE"));
            Assert.Equal(new[] { "result: EntityNotFound", "message: Upload document failed: Tag 'Nope' not found." },
                _repository.Upload(file, @"Parent Folder/Document=\Archive", "Tags=Nope"));
        }
    }
}
