/*
 * Checks the service connector's browse, download, lookup and search commands against a fresh
 * repository that each test builds and disposes. Each test registers the connector, uploads any
 * documents it needs, then runs one command and compares the output lines. The expected result
 * words differ by command (OK, CONTINUE, Successful, FAIL, Failed, InvalidSettings), so each
 * assertion pins the exact text. Entry ids in the expectations come from the seeded folders:
 * Invoices is 2, 2024 is 3, Letters is 4 and Archive is 5. The first uploaded document gets id 6.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// Browse, download, lookups and search through the service connector, run by the example host's runner.
    /// </summary>
    public class ServiceJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from its own repository
        /// and cannot see another test's uploads.
        /// </summary>
        private readonly TestRepository _repository = new TestRepository();

        public ServiceJobTests()
        {
            // The connector type must be joined before Run or Upload is called, because both route
            // through it.
            _repository.Join(typeof(Service.Connector));
        }

        public void Dispose()
        {
            _repository.Dispose();
        }

        private void Upload(string file, string folder, params string[] more_fields)
        {
            // The folder field comes first and the extra fields follow, so a caller never repeats
            // it. Only a line containing the success result is required, and any reference lines
            // are ignored.
            Assert.Contains("result: Success", _repository.Upload(file, new[] { "Parent Folder/Document=" + folder }.Concat(more_fields).ToArray()));
        }

        [Fact]
        public void Browse_EachBrowseType_FromTheRootAndFromAStartAtPath()
        {
            Upload(_repository.MakeText("memo.txt", "memo"), @"\Letters", "Is Electronic File=Yes");

            var folders = _repository.Run("browse");
            // With no BrowseType set, only folders are listed. The children come in name order,
            // not id order: Archive (5) before Invoices (2) and Letters (4). The result line
            // appears once for the node and once for its children.
            Assert.Equal(new[] { @"result: OK", @"node: \ |  | container | selectable", "result: OK",
                @"child: \Archive | Archive | container | selectable", @"child: \Invoices | Invoices | container | selectable", @"child: \Letters | Letters | container | selectable" }, folders);
            // Letters holds only the memo document, so a folders-only browse there yields no child
            // lines at all.
            Assert.Empty(_repository.Run("browse", @"\Letters").FindAll(l => l.StartsWith("child:")));

            // A documents-only browse marks the start folder as not selectable. The memo document
            // shows up without its .txt extension.
            var documents = _repository.Run("browse", "--set", "BrowseType=Documents", "--set", @"RootPath=\Letters");
            Assert.Contains(@"node: \Letters | Letters | container | not selectable", documents);
            Assert.Contains(@"child: \Letters\memo | memo | item | selectable", documents);

            // The combined type makes containers selectable again and still lists subfolders such
            // as 2024.
            var both = _repository.Run("browse", @"\Invoices", "--set", "BrowseType=Documents and Folders");
            Assert.Contains(@"node: \Invoices | Invoices | container | selectable", both);
            Assert.Contains(@"child: \Invoices\2024 | 2024 | container | selectable", both);
        }

        [Fact]
        public void Browse_WithABlankBrowseType_GivesItsMessage()
        {
            // A blank value is not treated as the default; the command reports InvalidSettings
            // with its own message.
            Assert.Equal(new[] { "result: InvalidSettings", "message: Browse type must not be blank" }, _repository.Run("browse", "--set", "BrowseType="));
        }

        [Fact]
        public void Download_ElectronicFileKeepsItsExtension_ImageDocumentComesAsMultiPageTiff()
        {
            Upload(_repository.MakeText("notes.txt", "plain text"), @"\Letters", "Is Electronic File=Yes");
            Upload(_repository.MakeTiff("scan.tif", "ONE", "TWO"), @"\Letters");
            var out_folder = Directory.CreateDirectory(Path.Combine(_repository.Files, "out")).FullName;

            // An electronic file comes back under its stored extension, so notes becomes notes.txt
            // with its original text.
            Assert.Contains("result: CONTINUE", _repository.Run("download", @"\Letters\notes", out_folder));
            Assert.Equal("plain text", File.ReadAllText(Path.Combine(out_folder, "notes.txt")));

            // A document stored only as image pages is written as a .tif with one frame per page:
            // the two pages ONE and TWO give two frames.
            _repository.Run("download", @"\Letters\scan", out_folder);
            using (var image = Image.FromFile(Path.Combine(out_folder, "scan.tif")))
                Assert.Equal(2, image.GetFrameCount(FrameDimension.Page));
        }

        [Fact]
        public void Download_WithAnEmptyNodeId_GivesItsMessage()
        {
            // An empty entry path fails with FAIL before any file is written.
            Assert.Equal(new[] { "result: FAIL", "message: Invalid entry path specified" }, _repository.Run("download", "", _repository.Files));
        }

        [Fact]
        public void Lookups_GiveTheRepositorysValues()
        {
            // LinkType reports OK where the other lookups report CONTINUE. In the Tag lookup, the
            // left part of a value line carries the tag's description.
            Assert.Equal(new[] { "result: OK", "value: Attachment | Attachment" }, _repository.Run("lookup", "LinkType"));
            Assert.Equal(new[] { "result: CONTINUE", "value: Reviewed - Checked by a clerk | Reviewed" }, _repository.Run("lookup", "Tag"));
            Assert.Equal(new[] { "result: CONTINUE", "value: Invoice | Invoice", "value: Letter | Letter" }, _repository.Run("lookup", "Template"));
            Assert.Equal(new[] { "result: CONTINUE", "value: DEFAULTVOL | DEFAULTVOL" }, _repository.Run("lookup", "Volume"));
            // A select-list lookup needs both the template and the list field. Values keep the
            // field's list order (Open, Paid, Cancelled) rather than being sorted.
            Assert.Equal(new[] { "result: CONTINUE", "value: Open | Open", "value: Paid | Paid", "value: Cancelled | Cancelled" },
                _repository.Run("lookup", "FieldSelectList", "--set", "Template=Invoice", "--set", "ListField=Status"));
        }

        [Fact]
        public void FieldSelectListLookup_WithABlankOrNonListField_Fails()
        {
            // A missing ListField and a field of a non-list type (Amount) fail with different
            // messages.
            Assert.Equal(new[] { "result: FAIL", "message: Field name must not be blank" }, _repository.Run("lookup", "FieldSelectList", "--set", "Template=Invoice"));
            Assert.Equal(new[] { "result: FAIL", "message: Invalid template field specified, field type must be List" },
                _repository.Run("lookup", "FieldSelectList", "--set", "Template=Invoice", "--set", "ListField=Amount"));
        }

        [Fact]
        public void Search_ByName_WithEachOperatorAndSearchType()
        {
            Upload(_repository.MakeText("Invoice 7.txt", "x"), @"\Invoices", "Is Electronic File=Yes");

            // The match ignores case, so "invoice 7" finds Invoice 7. The name is compared without
            // the .txt extension.
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID", @"found: Id=6 | Name=Invoice 7 | FullPath=\Invoices\Invoice 7 | EntryType=document" },
                _repository.Run("search", "Documents", "AND", "Name", "IsEqualTo", "invoice 7"));
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID", @"found: Id=2 | Name=Invoices | FullPath=\Invoices | EntryType=folder" },
                _repository.Run("search", "Folders", "AND", "Name", "StartsWith", "Invoice"));
            // With OR, each condition adds its own match: "7" matches Invoice 7 and "ters" matches
            // Letters, giving two results.
            Assert.Equal(2, _repository.Run("search", "Documents and Folders", "OR", "Name", "EndsWith", "7", "Name", "EndsWith", "ters").FindAll(l => l.StartsWith("found:")).Count);
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID", @"found: Id=5 | Name=Archive | FullPath=\Archive | EntryType=folder" },
                _repository.Run("search", "Documents and Folders", "AND", "Name", "Contains", "rch"));
        }

        [Fact]
        public void Search_WithinAParentFolderOrParentEntry_AndCappedByMaxResults()
        {
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID", @"found: Id=3 | Name=2024 | FullPath=\Invoices\2024 | EntryType=folder" },
                _repository.Run("search", "Folders", "AND", "Name", "Contains", "2", "--set", @"ParentFolder=\Invoices"));
            // Parent 4 is Letters, which holds no folder whose name contains 2, so only the header
            // lines come back.
            Assert.Equal(new[] { "result: Successful", "columns: Name=Name | Id=ID" }, _repository.Run("search", "Folders", "AND", "Name", "Contains", "2", "--parent", "4"));
            // MaxResults alone sets the count here, since more than two folders exist in the
            // repository.
            Assert.Equal(2, _repository.Run("search", "Folders", "AND", "Name", "Contains", "*", "--set", "MaxResults=2").FindAll(l => l.StartsWith("found:")).Count);
        }

        [Fact]
        public void Search_ByAnUnsupportedField_GivesItsMessage()
        {
            // Name and Text are accepted as search fields, while Title is rejected with a Failed
            // result.
            Assert.Equal(new[] { "result: Failed", "message: Search field 'Title' is not supported" }, _repository.Run("search", "Documents", "AND", "Title", "IsEqualTo", "x"));
        }
    }
}
