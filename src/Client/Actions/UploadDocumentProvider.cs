using System;
using System.IO;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Client.Actions
{
    /// <summary>
    /// A class that uploads a document to Laserfiche without user interaction, with the output
    /// action's settings.
    /// </summary>
    [ActionDescriptor("", "")]
    internal class UploadDocumentProvider : IUploadDocument
    {
        #region PRIVATE FIELDS

        private readonly Connector _connector;

        /// <summary>
        /// Defines the settings and handles their browse buttons, so both actions share them.
        /// </summary>
        private readonly JobOutputDocumentProvider _outputProvider;
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector">A Laserfiche connector instance.</param>
        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
            _outputProvider = new JobOutputDocumentProvider(connector);
        }
        #endregion

        #region PUBLIC IUPLOADDOCUMENT METHODS

        /// <summary>
        /// Defines the output action's settings (folder, volume, template, check boxes) and browse buttons.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            return _outputProvider.SettingDefinitions(context, upload_settings);
        }

        /// <summary>
        /// Creates a document from the file in the default folder, or in the folder of a previous
        /// step's folder reference, named after the file and renamed on a name clash.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="connection_settings">The connection settings used by all actions for connecting.</param>
        /// <param name="upload_settings">The settings of the action.</param>
        /// <param name="document_path">The path of the file on disk to be uploaded.</param>
        /// <param name="document_references">References to documents created elsewhere; the new document's ID is added.</param>
        /// <param name="document_info">Information about the document, such as page count.</param>
        /// <returns>The result of the upload.</returns>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                if (!_connector.CreateConnection(context, connection_settings, out var client))
                {
                    return ActionResult.Failed;
                }

                using (client)
                {
                    var folder_path = upload_settings[JobOutputDocumentProvider.DEFAULT_FOLDER].Value;

                    if (context.PreviousDocumentReferences.ContainsType(DocumentReferenceTypes.Folder))
                    {
                        folder_path = context.PreviousDocumentReferences.FirstItemByType(DocumentReferenceTypes.Folder).InternalValue;
                    }

                    context.LogDebugMessage(LogLevel.Information, $"Uploading '{document_path}' to folder '{folder_path}'");

                    var folder = client.Instance.GetEntryByPath(folder_path ?? "", true);

                    var options = new CreateDocumentOptions
                    {
                        DocumentName = Path.GetFileNameWithoutExtension(document_path),
                        AutoRename = true,
                        VolumeName = upload_settings[JobOutputDocumentProvider.DEFAULT_VOLUME].Value,
                        TemplateName = upload_settings[JobOutputDocumentProvider.DEFAULT_TEMPLATE].Value,
                        OcrPages = upload_settings[JobOutputDocumentProvider.GENERATE_SEARCHABLE_TEXT].Checked,
                        ImportAsElectronicFile = upload_settings[JobOutputDocumentProvider.IS_ELECTRONIC_FILE].Checked
                    };

                    if (!client.Instance.CreateDocument(folder.ID, document_path, options, out var entry, out var error_message))
                    {
                        context.LogDebugMessage(LogLevel.Error, error_message);
                        context.LogUserErrorMessage(error_message);
                        return ActionResult.Failed;
                    }

                    var id = entry.ID.ToString();
                    context.LogDebugMessage(LogLevel.Information, $"Created document '{entry.FullPath}' (ID {id})");
                    document_references.Add("DOCID", "Document ID", id, id, id, DocumentReferenceTypes.ID);

                    return ActionResult.Success;
                }
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Failed;
            }
        }
        #endregion
    }
}
