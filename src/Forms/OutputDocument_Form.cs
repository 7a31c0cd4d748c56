using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Laserfiche.Controls;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Forms
{
    /// <summary>
    /// The index card of a document sent to Laserfiche: its folder, name, volume, template and
    /// field values. OK creates the document and adds its ID to the job's references; a failure is
    /// shown in the status label (and to the user through the context) and the card stays open.
    /// Control names: folder_textbox, folder_browse_button, name_textbox, volume_combo,
    /// template_combo, fields_panel (holding a FieldRow_Control named "field_" + field name for
    /// each value), searchable_text_checkbox, electronic_file_checkbox, status_label, ok_button,
    /// cancel_button.
    /// </summary>
    internal class OutputDocument_Form : Form
    {
        #region PRIVATE FIELDS

        private IContext _context;
        private ILaserficheClient _client;
        private FormSettings _settings;
        private IDocumentReferenceCollection _documentReferences;
        private TextBox folder_textbox;
        private Button folder_browse_button;
        private TextBox name_textbox;
        private ComboBox volume_combo;
        private ComboBox template_combo;
        private FlowLayoutPanel fields_panel;
        private CheckBox searchable_text_checkbox;
        private CheckBox electronic_file_checkbox;
        private Label status_label;
        private Button ok_button;
        private Button cancel_button;
        #endregion

        #region NESTED TYPES

        /// <summary>
        /// The file to send and the defaults shown on the card.
        /// </summary>
        public class FormSettings
        {
            /// <summary>
            /// The path of the file on disk.
            /// </summary>
            public string DocumentPath { get; set; }

            /// <summary>
            /// The repository path of the folder; empty for the root.
            /// </summary>
            public string DefaultEntryPath { get; set; }

            /// <summary>
            /// The template chosen at first; empty for none.
            /// </summary>
            public string DefaultTemplate { get; set; }

            /// <summary>
            /// The volume chosen at first; empty for the folder's volume.
            /// </summary>
            public string DefaultVolume { get; set; }

            /// <summary>
            /// Whether Generate Searchable Text is checked at first.
            /// </summary>
            public bool GenerateSearchableText { get; set; }

            /// <summary>
            /// Whether Is Electronic File is checked at first.
            /// </summary>
            public bool IsElectronicFile { get; set; }
        }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        public OutputDocument_Form()
        {
            InitializeComponent();
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Shows the index card.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="client">The connected Laserfiche client.</param>
        /// <param name="settings">The file to send and the card's defaults.</param>
        /// <param name="document_references">The job's references, to which the new document's ID is added.</param>
        /// <returns>OK when the document was created, otherwise Cancel.</returns>
        public DialogResult ShowDialog(IContext context, ILaserficheClient client, FormSettings settings, IDocumentReferenceCollection document_references)
        {
            _context = context;
            _client = client;
            _settings = settings;
            _documentReferences = document_references;
            status_label.Text = "";

            folder_textbox.Text = string.IsNullOrWhiteSpace(settings.DefaultEntryPath) ? "\\" : settings.DefaultEntryPath;
            name_textbox.Text = Path.GetFileNameWithoutExtension(settings.DocumentPath ?? "");
            FillCombo(volume_combo, client.GetVolumeNames(), settings.DefaultVolume);
            FillCombo(template_combo, client.GetTemplateNames(), settings.DefaultTemplate);
            searchable_text_checkbox.Checked = settings.GenerateSearchableText;
            electronic_file_checkbox.Checked = settings.IsElectronicFile;

            return ShowDialog(context.OwnerWindow);
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Fills a combo with a blank item and the names, and selects the default (or the blank).
        /// </summary>
        private static void FillCombo(ComboBox combo, IEnumerable<string> names, string default_name)
        {
            combo.Items.Clear();
            combo.Items.Add("");
            combo.Items.AddRange((names ?? Enumerable.Empty<string>()).Cast<object>().ToArray());

            var index = combo.Items.Cast<string>().ToList().FindIndex(name => string.Equals(name, default_name?.Trim(), StringComparison.OrdinalIgnoreCase));
            combo.SelectedIndex = Math.Max(0, index);
        }

        /// <summary>
        /// Replaces the field rows with one row for each field of the template.
        /// </summary>
        private void LoadFields(string template_name)
        {
            fields_panel.SuspendLayout();
            try
            {
                foreach (var control in fields_panel.Controls.Cast<Control>().ToList())
                {
                    control.Dispose();
                }

                if (!string.IsNullOrEmpty(template_name))
                {
                    // Data and Unknown fields cannot be written, so they are left out.
                    var fields = _client.GetTemplateFields(template_name)
                        .Where(field => field.Type != TemplateFieldTypes.Data && field.Type != TemplateFieldTypes.Unknown);

                    foreach (var field in fields)
                    {
                        fields_panel.Controls.Add(CreateRow(field, false));
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                fields_panel.ResumeLayout();
            }
        }

        private FieldRow_Control CreateRow(TemplateFieldInfo field, bool is_extra_value)
        {
            var row = new FieldRow_Control(field, is_extra_value);
            row.ValueChanged += (sender, e) => status_label.Text = "";
            row.AddValueRequested += field_row_AddValueRequested;
            row.RemoveRequested += (sender, e) => ((Control)sender).Dispose();
            return row;
        }

        /// <summary>
        /// The values of the template's fields: each field with a value, and each required field
        /// even without one so that validation reports it.
        /// </summary>
        private List<FieldValue> GetFieldValues()
        {
            var field_values = new List<FieldValue>();

            foreach (var rows in fields_panel.Controls.OfType<FieldRow_Control>().GroupBy(row => row.Field))
            {
                var values = rows.Select(row => row.Value).Where(value => value != "").ToList();

                if (values.Count > 0 || rows.Key.Required)
                {
                    field_values.Add(new FieldValue { Name = rows.Key.Name, Type = rows.Key.Type, StringValues = values });
                }
            }

            return field_values;
        }

        private void ShowError(Exception ex)
        {
            _context.LogException(LogLevel.Error, ex, false);
            ShowError(ex.Message);
        }

        private void ShowError(string message)
        {
            status_label.Text = message;
            _context.LogUserErrorMessage(message);
        }
        #endregion

        #region LAYOUT

        private void InitializeComponent()
        {
            folder_textbox = new TextBox { Name = "folder_textbox", Location = new Point(90, 12), Size = new Size(300, 21) };
            folder_browse_button = new Button { Name = "folder_browse_button", Text = "Browse...", Location = new Point(396, 10), Size = new Size(72, 25) };
            name_textbox = new TextBox { Name = "name_textbox", Location = new Point(90, 41), Size = new Size(378, 21) };
            volume_combo = new ComboBox { Name = "volume_combo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 70), Size = new Size(200, 21) };
            template_combo = new ComboBox { Name = "template_combo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 99), Size = new Size(200, 21) };
            fields_panel = new FlowLayoutPanel { Name = "fields_panel", Location = new Point(12, 130), Size = new Size(456, 250), FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BorderStyle = BorderStyle.FixedSingle };
            searchable_text_checkbox = new CheckBox { Name = "searchable_text_checkbox", Text = "Generate Searchable Text", Location = new Point(12, 390), AutoSize = true };
            electronic_file_checkbox = new CheckBox { Name = "electronic_file_checkbox", Text = "Is Electronic File", Location = new Point(12, 413), AutoSize = true };
            status_label = new Label { Name = "status_label", ForeColor = Color.Firebrick, Location = new Point(12, 438), Size = new Size(456, 44) };
            ok_button = new Button { Name = "ok_button", Text = "OK", Location = new Point(312, 487), Size = new Size(75, 25) };
            cancel_button = new Button { Name = "cancel_button", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(393, 487), Size = new Size(75, 25) };

            folder_browse_button.Click += folder_browse_button_Click;
            template_combo.SelectedIndexChanged += template_combo_SelectedIndexChanged;
            ok_button.Click += ok_button_Click;

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(480, 524);
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Folder:", Location = new Point(12, 15), AutoSize = true }, folder_textbox, folder_browse_button,
                new Label { Text = "Name:", Location = new Point(12, 44), AutoSize = true }, name_textbox,
                new Label { Text = "Volume:", Location = new Point(12, 73), AutoSize = true }, volume_combo,
                new Label { Text = "Template:", Location = new Point(12, 102), AutoSize = true }, template_combo,
                fields_panel, searchable_text_checkbox, electronic_file_checkbox, status_label, ok_button, cancel_button
            });
            AcceptButton = ok_button;
            CancelButton = cancel_button;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "OutputDocument_Form";
            Text = "Output to Laserfiche";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region EVENT HANDLERS

        private void field_row_AddValueRequested(object sender, EventArgs e)
        {
            var field = ((FieldRow_Control)sender).Field;
            var index = fields_panel.Controls.Cast<Control>().ToList().FindLastIndex(control => (control as FieldRow_Control)?.Field == field);

            var row = CreateRow(field, true);
            fields_panel.Controls.Add(row);
            fields_panel.Controls.SetChildIndex(row, index + 1);
            fields_panel.ScrollControlIntoView(row);
        }

        private void template_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadFields(template_combo.SelectedItem as string);
        }

        private void folder_browse_button_Click(object sender, EventArgs e)
        {
            try
            {
                using (var browse_folder = new BrowseFolder_Form())
                {
                    if (browse_folder.ShowDialog("", _client, false) == DialogResult.OK)
                    {
                        folder_textbox.Text = browse_folder.SelectedItemInfo.FullPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void ok_button_Click(object sender, EventArgs e)
        {
            status_label.Text = "";

            var document_name = name_textbox.Text.Trim();
            if (document_name == "")
            {
                ShowError("Enter a name for the document.");
                return;
            }

            var template_name = template_combo.SelectedItem as string ?? "";

            Cursor = Cursors.WaitCursor;
            try
            {
                List<FieldValue> field_values = null;
                if (template_name != "")
                {
                    field_values = GetFieldValues();
                    _client.ValidateFieldValues(template_name, field_values);
                }

                var folder = _client.GetEntryByPath(folder_textbox.Text.Trim(), true);

                var options = new CreateDocumentOptions
                {
                    DocumentName = document_name,
                    AutoRename = false,
                    VolumeName = volume_combo.SelectedItem as string ?? "",
                    TemplateName = template_name,
                    FieldValues = field_values,
                    ImportAsElectronicFile = electronic_file_checkbox.Checked,
                    OcrPages = searchable_text_checkbox.Checked
                };

                if (!_client.CreateDocument(folder.ID, _settings.DocumentPath, options, out var entry, out var error_message))
                {
                    ShowError(error_message);
                    return;
                }

                var id = entry.ID.ToString();
                _context.LogDebugMessage(LogLevel.Information, $"Created document '{entry.FullPath}' (ID {id})");
                _documentReferences.Add("DOCID", "Document ID", id, id, id, DocumentReferenceTypes.ID);

                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        #endregion
    }
}
