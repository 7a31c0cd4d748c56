/*
 * Runs the client connector's actions end to end. Each test instance joins the connector, loaded
 * from its assembly, to its own copy of the sample repository. It then runs actions with
 * command-line style arguments through TestRepository.Run and checks the lines the runner printed.
 * Actions that open modal forms run inside FormDriver.Answer, whose steps are built by Choose,
 * Pick and SetField and receive the forms in the order they appear. Stored results are read back
 * from the repository file with StoredEntry, and Values pulls one field's values out of such an
 * entry.
 */
extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using static PriraTor.Connectors.Laserfiche.Tests.FormDriver;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// The client connector's jobs, run by the example host's runner, with its forms answered as a user would.
    /// </summary>
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Taken through the client alias; Join loads the connector from this type's assembly file,
        /// so only that assembly's location is used.
        /// </summary>
        private static readonly Type ClientConnector = typeof(client::PriraTor.Connectors.Laserfiche.Client.Connector);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an unchanged copy
        /// of the sample repository, and Dispose unloads the connector afterwards.
        /// </summary>
        private readonly TestRepository _repository = new TestRepository();

        public ClientTests()
        {
            // Joins with the default connection values only: localhost, this copy's name and the
            // admin account with its password.
            _repository.Join(ClientConnector);
        }

        public void Dispose()
        {
            _repository.Dispose();
        }

        /// <summary>
        /// Runs an action whose one form the step answers.
        /// </summary>
        private List<string> Run(Action<Form> step, params string[] args)
        {
            // Disposing the driver after the run throws if the step failed, was never used or
            // timed out, so a form that never appears fails the test.
            using (FormDriver.Answer(step))
                return _repository.Run(args);
        }

        private static List<string> Upload(TestRepository repository, string file, string folder)
        {
            // The folder and the searchable-text choice are passed as --set pairs, which the
            // runner reads as the action's settings.
            return repository.Run("upload", file, "--set", "DefaultFolder=" + folder, "--set", "GenerateSearchableText=No");
        }

        /// <summary>
        /// In BrowseFolder_Form: expands the top node down the names, chooses the last and presses OK.
        /// </summary>
        private static Action<Form> Choose(params string[] names)
        {
            return form =>
            {
                // A missing folder_tree makes Find throw inside the step; the driver records that,
                // closes the forms and reports it when disposed.
                var tree = Find<TreeView>(form, "folder_tree");
                tree.SelectedNode = Node(tree, names);
                Click(form, "ok_button");
            };
        }

        private static TreeNode Node(TreeView tree, params string[] names)
        {
            // Single throws unless there is exactly one top node and, at each level, exactly one
            // child with the name; for Choose("Invoices", "2024") the path is top node, then
            // Invoices, then 2024.
            var node = tree.Nodes.Cast<TreeNode>().Single();
            foreach (var name in names)
            {
                node.Expand();
                node = node.Nodes.Cast<TreeNode>().Single(child => child.Text == name);
            }
            // The chosen node is expanded too, so a caller can read its children, as the
            // folder-settings test does.
            node.Expand();
            return node;
        }

        /// <summary>
        /// In the host's choose-from-list form: checks the items offered, chooses one and presses OK.
        /// </summary>
        private static Action<Form> Pick(string choice, params string[] offered)
        {
            return form =>
            {
                var list = Find<ListBox>(form, "items");
                // The comparison is order-sensitive: the list must hold exactly these items, in
                // this order.
                Assert.Equal(offered, list.Items.Cast<string>());
                list.SelectedItem = choice;
                Click(form, "ok");
            };
        }

        /// <summary>
        /// On the index card: enters a field's values, adding a row for each value after the first.
        /// </summary>
        private static void SetField(Form card, string field, params string[] values)
        {
            // The first value goes into the row the card already shows. For Notes with "first" and
            // "second", i = 1 presses add_value_button on the first Notes row and then fills the
            // second row found.
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                    Click(card.Controls.Find("field_" + field, true)[0], "add_value_button");
                var row = card.Controls.Find("field_" + field, true)[i];
                // Only the row's direct children are searched for a combo; a row without one is
                // treated as a text row.
                if (row.Controls.Find("value_combo", false).FirstOrDefault() is ComboBox combo)
                    combo.SelectedItem = values[i];
                else
                    Find<TextBox>(row, "value_textbox").Text = values[i];
            }
        }

        private static string[] Values(XElement entry, string field)
        {
            // Single throws when the entry has no field of that name or has more than one; the
            // values come back in document order.
            return entry.Elements("Field").Single(f => (string)f.Attribute("Name") == field).Elements("Value").Select(v => v.Value).ToArray();
        }

        /// <summary>
        /// Both copies hold the password only as a placeholder in the connection settings, and the
        /// value comes from the context's secure placeholders. The second copy shows that a wrong
        /// value stops the upload.
        /// </summary>
        [Fact]
        public void Connection_WithASecurePlaceholderPassword_SignsIn_AndWithAWrongOneFails()
        {
            using (var good = new TestRepository())
            using (var wrong = new TestRepository())
            {
                good.Context.SecurePlaceholders["LF_PASSWORD"] = "admin123";
                good.Join(ClientConnector, "Password={LF_PASSWORD}");
                // A fresh copy is expected to give this first document id 6; tests that store into
                // a path needing two new folders expect 8.
                Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 6 | ID" }, Upload(good, good.MakeText("memo.txt", "memo"), @"\Letters"));

                wrong.Context.SecurePlaceholders["LF_PASSWORD"] = "wrong";
                wrong.Join(ClientConnector, "Password={LF_PASSWORD}");
                var lines = Upload(wrong, wrong.MakeText("memo.txt", "memo"), @"\Letters");
                Assert.StartsWith("error: Login to Laserfiche failed.", lines[0]);
                Assert.Contains("Error = Invalid user name or password.", lines);
                Assert.Equal("result: Failed", lines.Last());
                // A failed login must leave nothing stored.
                Assert.Null(wrong.StoredEntry(@"\Letters\memo"));
            }
        }

        [Fact]
        public void Import_ExportsTheChosenDocument_AndTurnsDownAFolder()
        {
            Upload(_repository, _repository.MakeText("memo.txt", "memo text"), @"\Letters");
            var target = Directory.CreateDirectory(Path.Combine(_repository.Files, "imported")).FullName;

            // With DefaultFolder=\Letters, the tree's top node must hold memo directly; the export
            // folder is the positional argument after "import".
            var lines = Run(Choose("memo"), "import", target, "--set", @"DefaultFolder=\Letters");
            Assert.Equal("result: Success", lines[0]);
            var path = lines[1].Substring("path: ".Length);
            Assert.Equal(target, Path.GetDirectoryName(path));
            Assert.Equal("memo text", File.ReadAllText(path));
            // After the result and the exported file's path, the reference names the document by
            // its full path rather than by an id.
            Assert.Equal(new[] { @"reference: DOCID | Document ID | \Letters\memo | ID" }, lines.Skip(2));

            // Without a default folder, Invoices sits under the top node. Choosing a folder is
            // turned down, with a Cancel result and an empty path line.
            Assert.Equal(new[] { "error: Only items of type 'Document' can be imported", "result: Cancel", "path: " }, Run(Choose("Invoices"), "import", target));
        }

        [Fact]
        public void Output_TheCardsTemplateValues_LandInANewFolder()
        {
            // The single step fills the whole card. The template is chosen before the field rows
            // are looked up, and Notes takes two values so the added row is covered.
            var lines = Run(card =>
            {
                Find<TextBox>(card, "folder_textbox").Text = @"\Invoices\2025\May";
                Find<TextBox>(card, "name_textbox").Text = "Invoice 1001";
                Find<ComboBox>(card, "template_combo").SelectedItem = "Invoice";
                SetField(card, "Invoice Number", "1001");
                SetField(card, "Status", "Paid");
                SetField(card, "Notes", "first", "second");
                Click(card, "ok_button");
            }, "output", _repository.MakeText("scan.txt", "invoice"), "--set", "GenerateSearchableText=No");

            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 8 | ID" }, lines);
            // The stored entry is read back from the repository file to check the template and
            // every field value the card set.
            var entry = _repository.StoredEntry(@"\Invoices\2025\May\Invoice 1001");
            Assert.Equal("Invoice", (string)entry.Attribute("Template"));
            Assert.Equal(new[] { "1001" }, Values(entry, "Invoice Number"));
            Assert.Equal(new[] { "Paid" }, Values(entry, "Status"));
            Assert.Equal(new[] { "first", "second" }, Values(entry, "Notes"));
        }

        [Fact]
        public void Output_WithAnEmptyRequiredField_KeepsTheCardOpenUntilCancelled()
        {
            // The steps record what they saw here, and the values are checked only after the run
            // has finished.
            string prefilled = null, browsed = null, status = null;
            List<string> lines;
            using (FormDriver.Answer(
                card =>
                {
                    prefilled = Find<TextBox>(card, "folder_textbox").Text;
                    // Queued with BeginInvoke so this step returns before the folder browser
                    // opens. The driver then hands the browser to Choose and, once it closes,
                    // hands the card again to the third step.
                    card.BeginInvoke((Action)(() => Click(card, "folder_browse_button")));
                },
                Choose("Archive"),
                card =>
                {
                    browsed = Find<TextBox>(card, "folder_textbox").Text;
                    Click(card, "ok_button");
                    status = Find<Label>(card, "status_label").Text;
                    // Pressing OK with a required field empty leaves DialogResult at None, so the
                    // card stays open until cancel is pressed.
                    Assert.Equal(DialogResult.None, card.DialogResult);
                    Click(card, "cancel_button");
                }))
                lines = _repository.Run("output", _repository.MakeText("scan.txt", "x"), "--set", @"DefaultFolder=\Letters", "--set", "DefaultTemplate=Invoice",
                    "--previous-folder", @"\Invoices\2024");

            // The folder box starts from --previous-folder rather than from the DefaultFolder
            // setting.
            Assert.Equal(@"\Invoices\2024", prefilled);
            Assert.Equal(@"\Archive", browsed);
            Assert.StartsWith("One or more required fields", status);
            // The validation message is also printed as the first line. Cancelling ends the action
            // as UserCanceled, with nothing stored in the browsed folder.
            Assert.StartsWith("error: One or more required fields", lines[0]);
            Assert.Equal("result: UserCanceled", lines.Last());
            Assert.Null(_repository.StoredEntry(@"\Archive\scan"));
        }

        [Fact]
        public void KfiBrowse_EachMode_GivesTheChosenValue_ListValuesNeedATemplate()
        {
            Func<string, string[]> success = value => new[] { "result: Success", "value: " + value };
            // Folder mode is the default: with RootPath=\Invoices the top node is \Invoices, so
            // choosing 2024 gives \Invoices\2024. The other modes open the host's list form, and
            // its offered items are checked.
            Assert.Equal(success(@"\Invoices\2024"), Run(Choose("2024"), "kfi-browse", "--set", @"RootPath=\Invoices"));
            Assert.Equal(success("Attachment"), Run(Pick("Attachment", "Attachment"), "kfi-browse", "--set", "BrowseMode=Link Types"));
            Assert.Equal(success("Paid"), Run(Pick("Paid", "Open", "Paid", "Cancelled"), "kfi-browse", "--set", "BrowseMode=List Values", "--set", "Template=Invoice", "--set", "ListField=Status"));
            Assert.Equal(success("Reviewed"), Run(Pick("Reviewed", "Reviewed"), "kfi-browse", "--set", "BrowseMode=Tags"));
            Assert.Equal(success("Letter"), Run(Pick("Letter", "Invoice", "Letter"), "kfi-browse", "--set", "BrowseMode=Templates"));
            Assert.Equal(success("DEFAULTVOL"), Run(Pick("DEFAULTVOL", "DEFAULTVOL"), "kfi-browse", "--set", "BrowseMode=Volumes"));

            // Run without a form driver, List Values with no Template is expected to fail before
            // any form is shown.
            Assert.Equal(new[] { "error: Laserfiche template name is required", "result: Failed" }, _repository.Run("kfi-browse", "--set", "BrowseMode=List Values", "--set", "ListField=Status"));
        }

        [Fact]
        public void Upload_IntoTheDefaultFolder_CreatesIt_AndAutoRenamesTheSecondCopy()
        {
            var file = _repository.MakeText("memo.txt", "memo");

            // The ids go from 8 to 9, so the second upload of the same file is stored as a new
            // document rather than replacing the first.
            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 8 | ID" }, Upload(_repository, file, @"\Letters\2025\May"));
            Assert.Equal(new[] { "result: Success", "reference: DOCID | Document ID | 9 | ID" }, Upload(_repository, file, @"\Letters\2025\May"));
            // The second copy is renamed "memo (2)" instead of replacing memo.
            Assert.Equal("9", (string)_repository.StoredEntry(@"\Letters\2025\May\memo (2)").Attribute("Id"));
        }

        [Fact]
        public void OutputSettings_BrowseTheDefaultFolderAmongFoldersOnly_AndTheVolumeAndTemplate()
        {
            Upload(_repository, _repository.MakeText("memo.txt", "memo"), @"\Letters");
            string[] letters = null;

            Assert.Equal(new[] { @"value: \Invoices\2024" }, Run(form =>
            {
                // The children of Letters are read before choosing; memo was uploaded there, so an
                // empty list shows that the tree offers folders only.
                letters = Node(Find<TreeView>(form, "folder_tree"), "Letters").Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
                Choose("Invoices", "2024")(form);
            }, "browse-setting", "output", "DefaultFolder"));
            Assert.Empty(letters);

            // Browsing a setting prints only a value line, with no result line.
            Assert.Equal(new[] { "value: DEFAULTVOL" }, Run(Pick("DEFAULTVOL", "DEFAULTVOL"), "browse-setting", "output", "DefaultVolume"));
            Assert.Equal(new[] { "value: Invoice" }, Run(Pick("Invoice", "Invoice", "Letter"), "browse-setting", "output", "DefaultTemplate"));
        }

        [Fact]
        public void KfiSettings_BrowseTheTemplate_ThenItsListFields()
        {
            Assert.Equal(new[] { "value: Letter" }, Run(Pick("Letter", "Invoice", "Letter"), "browse-setting", "kfi-browse", "Template"));
            Assert.Equal(new[] { "value: Status" }, Run(Pick("Status", "Status"), "browse-setting", "kfi-browse", "ListField", "--set", "Template=Invoice"));

            // ListField needs the Template setting; without it the action prints the error and
            // ends cancelled.
            Assert.Equal(new[] { "error: Template name is required", "cancelled" }, _repository.Run("browse-setting", "kfi-browse", "ListField"));
        }
    }
}
