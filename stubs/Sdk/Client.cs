// Stand-in for the connector host's SDK: the desktop (client) side.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    /// <summary>
    /// The result of a client action.
    /// </summary>
    public enum ActionResult
    {
        Success,
        Failed,
        Cancel,
        UserCanceled,
        AbnormalTermination
    }

    /// <summary>
    /// A desktop connector, created and driven by the host.
    /// </summary>
    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        string DocumentationPath { get; }

        void RegisterActions(IContext context, IConnectorActions actions);

        ActionResult Heartbeat(IContext context);

        bool SettingDefinitions(IContext context, ISettings connection_settings);

        ActionResult Load(IContext context);

        ActionResult Unload(IContext context);
    }

    /// <summary>
    /// The register in which a connector names the provider of each action interface.
    /// </summary>
    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }

    /// <summary>
    /// Options of IContext.ReplacePlaceholders.
    /// </summary>
    public class ReplacePlaceholderOptions
    {
        /// <summary>
        /// Whether secure placeholders (such as passwords) are replaced too.
        /// </summary>
        public bool IncludeSecurePlaceholders { get; set; }
    }

    /// <summary>
    /// Dialogs that the host offers to its connectors.
    /// </summary>
    public interface IFormTools
    {
        /// <summary>
        /// Lets the user choose one item; Success with the chosen item, else Cancel.
        /// </summary>
        ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<string> descriptions, out string selected_item, string initial_item, IWin32Window owner);
    }

    /// <summary>
    /// What the host hands a client action: logging, placeholders, dialogs and the job's earlier references.
    /// </summary>
    public interface IContext : ILogger
    {
        /// <summary>
        /// Shows an error message to the user.
        /// </summary>
        void LogUserErrorMessage(string message);

        /// <summary>
        /// Replaces each {NAME} placeholder with its value.
        /// </summary>
        string ReplacePlaceholders(string value, ReplacePlaceholderOptions options = null);

        IFormTools FormTools { get; }

        IWin32Window OwnerWindow { get; }

        /// <summary>
        /// References made by earlier steps of the job.
        /// </summary>
        IDocumentReferenceCollection PreviousDocumentReferences { get; }
    }

    /// <summary>
    /// Data of ISettings.SettingBrowsing: the handler sets NewValue, or Cancel.
    /// </summary>
    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }

        public ISettings ConnectionSettings { get; set; }

        public ISettings ActionSettings { get; set; }

        public ISetting CurrentSetting { get; set; }

        public string NewValue { get; set; }

        public bool Cancel { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    /// <summary>
    /// Information about a document given to an output action.
    /// </summary>
    public interface IDocumentInfo
    {
    }

    /// <summary>
    /// Kinds of KFI field.
    /// </summary>
    public enum KfiFieldTypes
    {
        MultiLine
    }

    /// <summary>
    /// Imports a document from the repository into a job.
    /// </summary>
    public interface IJobImportDocument
    {
        bool SettingDefinitions(IContext context, ISettings import_document_settings);

        ActionResult ImportDocument(IContext context, ISettings connection_settings, ISettings import_document_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
    }

    /// <summary>
    /// Outputs a job's document to the repository.
    /// </summary>
    public interface IJobOutputDocument
    {
        bool SettingDefinitions(IContext context, ISettings output_settings);

        ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    /// <summary>
    /// Uploads a document to the repository without user interaction.
    /// </summary>
    public interface IUploadDocument
    {
        bool SettingDefinitions(IContext context, ISettings upload_settings);

        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    /// <summary>
    /// Fills a KFI (key from image) field by browsing.
    /// </summary>
    public interface IKfiBrowse
    {
        bool SettingDefinitions(IContext context, ISettings kfi_field_settings);

        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);

        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);

        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
    }
}
