using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Laserfiche.Library.Search;

namespace PriraTor.Connectors.Laserfiche.Library
{
    internal interface ILaserficheClient : IDisposable
    {
        #region Properties

        /// <summary>
        /// Logger used for logging messages.
        /// </summary>
        PriraTor.Connectors.Sdk.Core.ILogger Logger { get; set; }

        /// <summary>
        /// Indicates that client is connected to the server.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Indicates that client is disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Server name.
        /// </summary>
        string ServerName { get; }

        /// <summary>
        /// Database name.
        /// </summary>
        string DatabaseName { get; }

        /// <summary>
        /// User name.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Password.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Indicates that Secure Socket Layer (SSL)
        /// is used for connection.
        /// </summary>
        bool UseSsl { get; }

        #endregion

        #region Connection methods

        /// <summary>
        /// Connects client to the server.
        /// </summary>
        /// <param name="connection_settings">Connection configuration.</param>
        /// <param name="error_message">The error message.</param>
        /// <returns>True if client connected successfully, false otherwise.</returns>
        bool Connect(ConnectionSettings connection_settings, out string error_message);

        /// <summary>
        /// Disconnects client from the server.
        /// </summary>
        void Disconnect();

        #endregion

        #region Entries methods

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <returns>Entry info for root folder.</returns>
        EntryInfo GetRootFolder();

        /// <summary>
        /// Gets the entry by id.
        /// </summary>
        /// <param name="entry_id">Entry id.</param>
        /// <returns>Entry info or null if not found.</returns>
        EntryInfo GetEntryById(int entry_id);

        /// <summary>
        /// Gets the entry by path.
        /// </summary>
        /// <param name="entry_path">Full path to entry.</param>
        /// <returns>Entry info or null if not found.</returns>
        EntryInfo GetEntryByPath(string entry_path);

        /// <summary>
        /// Gets the entry by path.
        /// </summary>
        /// <param name="entry_path">Full path to entry.</param>
        /// <param name="create_missing_folders">Indicates that we need to create missing folders.</param>
        /// <returns>Entry info or null if not found.</returns>
        EntryInfo GetEntryByPath(string entry_path,
            bool create_missing_folders);

        /// <summary>
        /// Gets the entry by name.
        /// </summary>
        /// <param name="parent_id">Parent folder id.</param>
        /// <param name="entry_name">Entry name.</param>
        /// <returns>Entry info or null if not found.</returns>
        EntryInfo GetEntryByName(int parent_id,
            string entry_name);

        /// <summary>
        /// Gets the contents for folder with specified id.
        /// </summary>
        /// <param name="entry_id">The folder id.</param>
        /// <returns>List of entries in folder.</returns>
        IEnumerable<EntryInfo> GetFolderContents(int entry_id);

        /// <summary>
        /// Gets the contents for folder with specified path.
        /// </summary>
        /// <param name="entry_path">The full path to folder.</param>
        /// <returns>List of entries in folder.</returns>
        IEnumerable<EntryInfo> GetFolderContents(string entry_path);

        /// <summary>
        /// Determines that child entry with specified name exists.
        /// </summary>
        /// <param name="parent_id">Parent folder id.</param>
        /// <param name="entry_name">Entry name.</param>
        /// <returns>True if entry exists, false otherwise.</returns>
        bool ChildEntryExists(int parent_id,
            string entry_name);

        /// <summary>
        /// Creates new folder.
        /// </summary>
        /// <param name="partent_id">The parent folder id.</param>
        /// <param name="folder_name">Folder name.</param>
        /// <param name="auto_rename">Determines whether to rename folder if there is already an another folder with same name.</param>
        /// <param name="folder_id">When this method returns, contains id for created folder.</param>
        /// <param name="error_message">When this method returns, contains error if creation failed.</param>
        /// <returns>True if folder created successfully, false otherwise.</returns>
        bool CreateFolder(int partent_id,
            string folder_name,
            bool auto_rename,
            out int folder_id,
            out string error_message);

        /// <summary>
        /// Searches for entries based on custom filter.
        /// </summary>
        /// <param name="search_filter">Search filter.</param>
        /// <param name="max_results">Max results to return.</param>
        /// <returns>List of entries found.</returns>
        IEnumerable<EntryInfo> Search(ILFSearchFilter search_filter,
            int max_results);
        #endregion

        #region Document methods

        /// <summary>
        /// Creates document.
        /// </summary>
        /// <param name="folder_id">Parent folder where document will be created.</param>
        /// <param name="document_path">Path to the document.</param>
        /// <param name="create_options">Additional create parameters.</param>
        /// <param name="document_info">When this method returns, contains an information about created document.</param>
        /// <param name="error_message">When this method returns, contains error if creation failed.</param>
        /// <returns>True if document created successfully, false otherwise.</returns>
        bool CreateDocument(int folder_id,
            string document_path,
            CreateDocumentOptions create_options,
            out EntryInfo document_info,
            out string error_message);

        /// <summary>
        /// Uploads new revision for document.
        /// </summary>
        /// <param name="document_id">Document Id</param>
        /// <param name="document_path">Path to the document</param>
        /// <param name="create_options">Additional create parameters</param>
        /// <param name="document_info">Information about created document</param>
        /// <param name="error_message">Error if creation failed</param>
        /// <returns>True if revision uploaded successfully, false otherwise.</returns>
        bool UploadRevision(int document_id,
            string document_path,
            CreateDocumentOptions create_options,
            out EntryInfo document_info,
            out string error_message);

        /// <summary>
        /// Replaces document with new content.
        /// </summary>
        /// <param name="document_id">Document ID.</param>
        /// <param name="document_path">Path to new document content.</param>
        /// <param name="create_options">Additional change document parameters.</param>
        /// <param name="document_info">When this method returns, contains an information about replaced document.</param>
        /// <param name="error_message">When this method returns, contains error if replacement failed.</param>
        /// <returns>True if document replaced successfully, false otherwise.</returns>
        bool ReplaceDocument(int document_id,
            string document_path,
            CreateDocumentOptions create_options,
            out EntryInfo document_info,
            out string error_message);

        /// <summary>
        /// Appends new content to the document.
        /// </summary>
        /// <param name="document_id">Document ID.</param>
        /// <param name="document_path">Path to new document content.</param>
        /// <param name="create_options">Additional change document parameters.</param>
        /// <param name="document_tools">Document tools interface.</param>
        /// <param name="document_info">When this method returns, contains an information about replaced document.</param>
        /// <param name="error_message">When this method returns, contains error if replacement failed.</param>
        /// <returns>True if document appended successfully, false otherwise.</returns>
        bool AppendDocument(int document_id,
            string document_path,
            CreateDocumentOptions create_options,
            IDocumentToolsBase document_tools,
            out EntryInfo document_info,
            out string error_message);

        /// <summary>
        /// Prepends new content to the document.
        /// </summary>
        /// <param name="document_id">Document ID.</param>
        /// <param name="document_path">Path to new document content.</param>
        /// <param name="create_options">Additional change document parameters.</param>
        /// <param name="document_tools">Document tools interface.</param>
        /// <param name="document_info">When this method returns, contains an information about replaced document.</param>
        /// <param name="error_message">When this method returns, contains error if replacement failed.</param>
        /// <returns>True if document prepended successfully, false otherwise.</returns>
        bool PrependDocument(int document_id,
            string document_path,
            CreateDocumentOptions create_options,
            IDocumentToolsBase document_tools,
            out EntryInfo document_info,
            out string error_message);

        /// <summary>
        /// Exports file from Laserfiche server to local folder.
        /// Does not work with compound documents (series).
        /// </summary>
        /// <param name="document_path">Path to document that must be exported.</param>
        /// <param name="export_folder">Full path to folder where document must be exported.</param>
        /// <param name="returned_document_path">Returned document path.</param>
        /// <param name="document_info">Document information.</param>
        /// <returns>True if document is exported successfully, false otherwise.</returns>
        bool ExportFile(string document_path,
            string export_folder,
            out string returned_document_path,
            out EntryInfo document_info);

        #endregion

        #region Template methods

        /// <summary>
        /// Gets all templates.
        /// </summary>
        /// <returns>List of template names.</returns>
        IEnumerable<string> GetTemplateNames();

        /// <summary>
        /// Gets all fields for specified template.
        /// </summary>
        /// <param name="template_name">Template name.</param>
        /// <returns>List of template fields.</returns>
        IEnumerable<TemplateFieldInfo> GetTemplateFields(string template_name);

        /// <summary>
        /// Gets possible values for field with list type.
        /// </summary>
        /// <param name="template_name">Template name.</param>
        /// <param name="field_name">Field name.</param>
        /// <returns>List of possible values for list field.</returns>
        IEnumerable<string> GetFieldListValues(string template_name,
            string field_name);

        /// <summary>
        /// Validates field values.
        /// </summary>
        /// <param name="template_name">Template name.</param>
        /// <param name="fields">Field values.</param>
        void ValidateFieldValues(string template_name,
            IEnumerable<FieldValue> fields);

        #endregion

        #region Link/Tag methods

        /// <summary>
        /// Gets all link types.
        /// </summary>
        /// <returns>List of link types.</returns>
        IEnumerable<string> GetLinkTypes();

        /// <summary>
        /// Gets all tags.
        /// </summary>
        /// <returns>List of tags.</returns>
        IEnumerable<TagInfo> GetAllTags();

        #endregion

        #region Volume methods

        /// <summary>
        /// Gets all volume names.
        /// </summary>
        /// <returns>List of volume names.</returns>
        IEnumerable<string> GetVolumeNames();

        #endregion
    }
}
