/*
 * Imports one document from a Laserfiche repository through a folder-browse dialog, and lets the
 * designer set the folder that the dialog opens at. SettingDefinitions registers a single browse
 * setting and hooks OnBrowseSetting, which opens a connection and shows BrowseFolder_Form so the
 * designer can pick that folder's path. At run time ImportDocument opens a connection and shows
 * the same dialog, starting at the saved folder. It exports the chosen document into the target
 * folder and records the document's repository path as an ID reference for later reimport. Both
 * paths log exceptions and turn them into a cancelled browse or a Failed result.
 */
using PriraTor.Connectors.Laserfiche.Forms;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Laserfiche.Client.Actions
{
    [ActionDescriptor("", "")]
    class JobImportDocumentProvider : IJobImportDocument
    {
        #region Constants+Variables
        /// <summary>
        /// Setting id that links the registered browse setting, the id check in OnBrowseSetting and
        /// the value lookup in ImportDocument.
        /// </summary>
        private const string DEFAULT_FOLDER = "DefaultFolder";

        private readonly Connector _connector;

        #endregion

        #region Construction

        public JobImportDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        #endregion

        #region Configuration
        public bool SettingDefinitions(IContext context, ISettings import_document_settings)
        {

            import_document_settings.AddBrowseSetting(
                DEFAULT_FOLDER,
                "Default Folder",
                "Select the default folder to browse when choosing a document.",
                 ConnectorBrowseButtons.None,
                ConnectorEditModes.EditableAndDesignable);

            // The handler is raised for browse buttons in these settings but acts only on
            // DEFAULT_FOLDER, so any other id leaves the event unchanged.
            import_document_settings.SettingBrowsing += OnBrowseSetting;

            return true;
        }

        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                IPooledConnection pooled_connection;

                // The folder tree is read from the repository, so a connection is needed first; if
                // it cannot be made the browse is cancelled and no new value is set.
                if (!_connector.CreateConnection(e.Context, e.ConnectionSettings, out pooled_connection))
                {
                    e.Cancel = true;

                    return;
                }

                using (pooled_connection)
                {
                    if (e.CurrentSetting.Id == DEFAULT_FOLDER)
                    {
                        // displays the Browse Folder form and allows the user to config the Path value
                        using (var browse_folder = new BrowseFolder_Form())
                        {
                            // Starts at an empty path with the last flag false, the flag that
                            // KfiBrowseProvider fills from its Show Documents setting.
                            if (browse_folder.ShowDialog("", pooled_connection.Instance, false) == System.Windows.Forms.DialogResult.OK)
                            {
                                e.NewValue = browse_folder.SelectedItemInfo.FullPath;
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.Quiet, ex);
                e.Context.LogUserErrorMessage(ex.Message);

                // Any exception, including one raised by the dialog, is logged in full, shown to
                // the user as a message and cancels the browse.
                e.Cancel = true;
            }
        }
        #endregion

        #region Business
        public ActionResult ImportDocument(
            IContext context,
            ISettings connection_settings,
            ISettings import_document_settings,
            IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete, string target_folder,
            out string returned_document_path,
            IDocumentReferenceCollection document_references)
        {
            // An out parameter must be assigned on every return path, including the Failed return
            // from the catch, so it starts empty and only ExportFile fills it.
            returned_document_path = "";

            try
            {
                IPooledConnection pooled_connection;

                if (!_connector.CreateConnection(context, connection_settings, out pooled_connection))
                    return ActionResult.Failed;

                using (pooled_connection)
                {


                    // The folder saved at design time becomes the dialog's start location, and
                    // passing true lets documents be picked as well as folders.
                    var defaultFolderLocation = import_document_settings[DEFAULT_FOLDER].Value;
                    using (var browse_folder = new BrowseFolder_Form())
                    {
                        if (browse_folder.ShowDialog(defaultFolderLocation, pooled_connection.Instance, true) == System.Windows.Forms.DialogResult.OK)
                        {
                            EntryInfo entryInfo = browse_folder.SelectedItemInfo;
                            // Folders can still be selected in the dialog, so the type is checked;
                            // a non-document logs an error for the user and ends in Cancel rather
                            // than Failed.
                            if (entryInfo.EntryType == EntryTypes.Document)
                            {
                                // ExportFile writes the document into target_folder, reports the
                                // written path through returned_document_path and replaces
                                // entryInfo with the info it returns, which the reference below
                                // then uses. A false result falls through to Cancel without a
                                // message.
                                if (pooled_connection.Instance.ExportFile(entryInfo.FullPath, target_folder, out returned_document_path, out entryInfo))
                                {
                                    //Add document ID to PDR for reimport setup
                                    context.LogDebugMessage(LogLevel.Verbose, "Updating PreviousDocumentReference");
                                    // The repository full path is passed for all three value
                                    // arguments of the ID reference.
                                    document_references.Add("DOCID", "Document ID", entryInfo.FullPath, entryInfo.FullPath, entryInfo.FullPath, DocumentReferenceTypes.ID);
                                    return ActionResult.Success;
                                }

                            }
                            else
                            {
                                context.LogUserErrorMessage("Only items of type 'Document' can be imported");
                            }
                            return ActionResult.Cancel;
                        }
                        // Closing the dialog without OK is treated as a user cancel, not a
                        // failure.
                        return ActionResult.Cancel;
                    }
                }
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Quiet, ex);
                context.LogUserErrorMessage(ex.Message);

                return ActionResult.Failed;
            }
        }

        #endregion
    }
}
