using System;
using System.IO;
using System.Windows.Forms;
using PriraTor.Connectors.Laserfiche.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Client.Actions
{
    /// <summary>
    /// A class that exports a checked out document to Laserfiche.
    /// </summary>
    [ActionDescriptor("", "")]
    internal class JobOutputDocumentProvider : IJobOutputDocument
    {
        #region PRIVATE CONSTANTS

        internal const string DEFAULT_FOLDER = "DefaultFolder";
        internal const string DEFAULT_VOLUME = "DefaultVolume";
        internal const string DEFAULT_TEMPLATE = "DefaultTemplate";
        internal const string GENERATE_SEARCHABLE_TEXT = "GenerateSearchableText";
        internal const string IS_ELECTRONIC_FILE = "IsElectronicFile";
        #endregion

        #region PRIVATE FIELDS

        private readonly Connector _connector;
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector">A Laserfiche connector instance.</param>
        public JobOutputDocumentProvider(Connector connector)
        {
            _connector = connector;
        }
        #endregion

        #region PUBLIC IJOBOUTPUTDOCUMENT METHODS

        /// <summary>
        /// A function containing the list of settings specific to the action that the user can configure.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="output_settings">The settings collection instance.</param>
        /// <returns>A boolean to determine if the action accepted the changed settings.</returns>
        public bool SettingDefinitions(IContext context, ISettings output_settings)
        {
            output_settings.AddBrowseSetting(DEFAULT_FOLDER, "Default Folder", "Select the default folder to browse when choosing a document.");
            output_settings.AddBrowseSetting(DEFAULT_VOLUME, "Default Volume", "Specify the default volume to display on the index card, or leave blank.");
            output_settings.AddBrowseSetting(DEFAULT_TEMPLATE, "Default Template", "Specify the default template to display on the index card, or leave blank.");
            output_settings.AddCheckBoxSetting(GENERATE_SEARCHABLE_TEXT, "Generate Searchable Text", "Generate searchable text for document pages. [Uses the Laserfiche Toolkits inbuilt OCR Engine]", "Yes", "No", true);
            output_settings.AddCheckBoxSetting(IS_ELECTRONIC_FILE, "Is Electronic File", "Select Yes to import the file into the Laserfiche server, or No to import the pages.", "Yes", "No", true);

            // Subscribing adds a handler each time SettingDefinitions runs on the same settings
            // object, so repeated calls could show the browse dialogs more than once.
            output_settings.SettingBrowsing += OnBrowseSetting;

            return true;
        }

        /// <summary>
        /// A function to handle the act of browsing a setting (triggering its associated browse button).
        /// </summary>
        /// <param name="sender">The class instance that called the event.</param>
        /// <param name="e">The event parameters for this event.</param>
        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                // Each browse takes a pooled connection. If none can be acquired the browse is
                // cancelled and the error has already been shown.
                if (!_connector.CreateConnection(e.Context, e.ConnectionSettings, out var client))
                {
                    e.Cancel = true;
                    return;
                }

                try
                {
                    switch (e.CurrentSetting.Id)
                    {
                        case DEFAULT_FOLDER:
                            using (var ui = new BrowseFolder_Form())
                            {
                                // The empty string is the starting path passed to the dialog, and
                                // false is the third dialog argument.
                                if (ui.ShowDialog("", client.Instance, false) == DialogResult.OK)
                                {
                                    e.NewValue = ui.SelectedItemInfo.FullPath;
                                }
                                else
                                {
                                    e.Cancel = true;
                                }
                            }
                            break;
                        case DEFAULT_VOLUME:
                            var volumes = client.Instance.GetVolumeNames();
                            // Picking nothing or closing the list cancels the change, so the saved
                            // value stays as it was.
                            if (e.Context.FormTools.ShowChooseFromListForm("Select a Volume", "", volumes, null, out var selected_volume, "", e.Context.OwnerWindow) == ActionResult.Success)
                            {
                                e.NewValue = selected_volume;
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                            break;
                        case DEFAULT_TEMPLATE:
                            var templates = client.Instance.GetTemplateNames();
                            if (e.Context.FormTools.ShowChooseFromListForm("Select a Template", "", templates, null, out var selected_template, "", e.Context.OwnerWindow) == ActionResult.Success)
                            {
                                e.NewValue = selected_template;
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                            break;
                        default:
                            // Settings without a browse action leave the event untouched, neither
                            // cancelled nor given a new value.
                            break;
                    }
                }
                finally
                {
                    // return the connection to the connection pool
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.Error, ex, false);
                e.Context.LogUserErrorMessage(ex.Message);
                // Any error, including one from the dialogs, cancels the edit so a partial value
                // is never saved.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A function carrying out the actual processing performed by this action.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="connection_settings">The connection settings used by all actions for connecting.</param>
        /// <param name="output_settings">The settings required by the API for output.</param>
        /// <param name="document_path">The path of the file on disk to be ingested.</param>
        /// <param name="document_references">References to documents created elsewhere.</param>
        /// <param name="document_info">Information about the document, such as page count.</param>
        /// <returns>The result of the ingestion.</returns>
        public ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                if (!_connector.CreateConnection(context, connection_settings, out var client))
                {
                    // Creating the connection has already logged the error and shown it to the
                    // user, so this only reports the failed result.
                    return ActionResult.AbnormalTermination;
                }

                try
                {
                    var settings = new OutputDocument_Form.FormSettings
                    {
                        DocumentPath = document_path,
                        DefaultEntryPath = output_settings[DEFAULT_FOLDER].Value,
                        DefaultTemplate = output_settings[DEFAULT_TEMPLATE].Value,
                        DefaultVolume = output_settings[DEFAULT_VOLUME].Value,
                        GenerateSearchableText = output_settings[GENERATE_SEARCHABLE_TEXT].Checked,
                        IsElectronicFile = output_settings[IS_ELECTRONIC_FILE].Checked
                    };

                    // A folder reference from an earlier step in the job overrides the configured
                    // default folder.
                    if (context.PreviousDocumentReferences.ContainsType(DocumentReferenceTypes.Folder))
                    {
                        settings.DefaultEntryPath = context.PreviousDocumentReferences.FirstItemByType(DocumentReferenceTypes.Folder).InternalValue;
                    }

                    using (OutputDocument_Form ui = new OutputDocument_Form())
                    {
                        // Only OK counts as success. Cancel maps to a user cancel, and any other
                        // dialog result is treated as abnormal.
                        switch (ui.ShowDialog(context, client.Instance, settings, document_references))
                        {
                            case DialogResult.OK:
                                return ActionResult.Success;
                            case DialogResult.Cancel:
                                return ActionResult.UserCanceled;
                            default:
                                return ActionResult.AbnormalTermination;
                        }
                    }
                }
                finally
                {
                    // return the connection to the connection pool
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the form or the pool are logged, shown to the user and returned
                // as abnormal termination rather than thrown.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.AbnormalTermination;
            }
        }
        #endregion
    }
}
