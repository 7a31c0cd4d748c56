// Stand-in for the connector host's SDK: the types that both the client and the service connectors use.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Core
{
    #region Logging

    /// <summary>
    /// Levels of a log message, from the most to the least important.
    /// </summary>
    public enum LogLevel
    {
        Quiet,
        Critical,
        Error,
        Warning,
        Information,
        Medium,
        Minor,
        Verbose,
        Debug,
        Trace
    }

    /// <summary>
    /// Writes the connector's messages to the host's log.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a message at the given level.
        /// </summary>
        void LogDebugMessage(LogLevel level, string message);

        /// <summary>
        /// Logs an exception at the given level, with its stack trace when asked for.
        /// </summary>
        void LogException(LogLevel level, Exception exception, bool include_stack_trace = true);
    }

    #endregion

    #region Settings

    /// <summary>
    /// Validations the host applies to a text setting (connector side names).
    /// </summary>
    public enum TextBoxValidations
    {
        None,
        AllowOnlyNumbers,
        Integer
    }

    /// <summary>
    /// Validations the host applies to a text setting (client side names).
    /// </summary>
    public enum ConnectorTextBoxValidations
    {
        Integer
    }

    /// <summary>
    /// Where the user may change a setting.
    /// </summary>
    public enum ConnectorEditModes
    {
        Editable,
        Designable,
        EditableAndDesignable
    }

    /// <summary>
    /// Extra buttons shown beside a browse setting.
    /// </summary>
    public enum ConnectorBrowseButtons
    {
        None
    }

    /// <summary>
    /// One setting: its id, its current value and, for a check box, whether it is checked.
    /// </summary>
    public interface ISetting
    {
        string Id { get; }

        /// <summary>
        /// The value; the definition's default until set.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Whether the value is the check box's "checked" value.
        /// </summary>
        bool Checked { get; }
    }

    /// <summary>
    /// The settings of a connection or of an action, defined by the connector and filled by the host.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// The setting with the given id.
        /// </summary>
        ISetting this[string id] { get; }

        /// <summary>
        /// Raised when the user presses a setting's browse button.
        /// </summary>
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        void AddTextSetting(string id, string label, string description);

        void AddTextSetting(string id, string label, string description, TextBoxValidations validation, string default_value);

        void AddTextSetting(string id, string label, string description, ConnectorTextBoxValidations validation, string default_value);

        void AddPasswordSetting(string id, string label, string description);

        void AddListSetting(string id, string label, string description, string default_value, IEnumerable<string> values);

        void AddListSetting(string id, string label, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> values, IEnumerable<string> display_values = null, string category = null);

        void AddCheckBoxSetting(string id, string label, string description, string checked_value, string unchecked_value, bool default_checked = false);

        void AddBrowseSetting(string id, string label, string description, ConnectorBrowseButtons buttons = ConnectorBrowseButtons.None, ConnectorEditModes edit_mode = ConnectorEditModes.Editable);
    }

    /// <summary>
    /// Names an action provider for the host: its id and the name shown to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    #endregion

    #region Documents

    /// <summary>
    /// Kinds of document reference.
    /// </summary>
    public enum DocumentReferenceTypes
    {
        ID,
        Folder,
        ProviderDocumentIDReference
    }

    /// <summary>
    /// A reference to a document or folder kept with the job.
    /// </summary>
    public interface IDocumentReference
    {
        string Id { get; }

        string Name { get; }

        string DisplayValue { get; }

        string InternalValue { get; }

        string ExternalValue { get; }

        DocumentReferenceTypes Type { get; }
    }

    /// <summary>
    /// The references a job keeps to the documents made by its actions.
    /// </summary>
    public interface IDocumentReferenceCollection : IEnumerable<IDocumentReference>
    {
        void Add(string id, string name, string display_value, string internal_value, string external_value, DocumentReferenceTypes type);

        bool ContainsType(DocumentReferenceTypes type);

        /// <summary>
        /// The first reference of the type, or null.
        /// </summary>
        IDocumentReference FirstItemByType(DocumentReferenceTypes type);
    }

    /// <summary>
    /// Where merged pages go in the target document.
    /// </summary>
    public enum MergeActions
    {
        /// <summary>
        /// The source's pages after the target's.
        /// </summary>
        AppendPages,

        /// <summary>
        /// The source's pages before the target's.
        /// </summary>
        InsertPages
    }

    /// <summary>
    /// Document tools that the host lends to its connectors.
    /// </summary>
    public interface IDocumentToolsBase
    {
        /// <summary>
        /// Merges the pages of source into target; false when a file cannot be read.
        /// </summary>
        bool MergeDocuments(string source_path, string target_path, MergeActions merge_action);
    }

    #endregion
}
