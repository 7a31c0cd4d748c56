/*
 * Supplies a browse tree of repository entries for a connector action. The user picks a browse
 * type and an optional start path in settings, and the host then asks for a single node or for a
 * node's children by id. Each request takes a pooled connection from the shared Connector,
 * replaces a blank id with the start path or the root path "\\", and looks entries up by path.
 * Node ids are the entries' full paths, so an id returned by one call can be passed straight back
 * into the next. The browse type decides which entries are listed and which can be selected, and
 * failures come back as status results rather than as thrown exceptions.
 */
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    [ActionDescriptor("DocumentAndFolder", "Browse Documents and Folders", Description = "Browse for document or folder.")]
    class DocumentAndFolderBrowseProvider : IBrowse
    {
        #region Fields

        /// <summary>
        /// Shared connector that hands out pooled connections for the given connection settings;
        /// both browse calls and their lookups go through it.
        /// </summary>
        private readonly Connector _connector;
        /// <summary>
        /// Choices offered for the browse type setting. Each must match a case in the switch
        /// statements of GetNodeAsync and GetChildrenAsync, or a selection falls to the default
        /// branch and is reported as not supported.
        /// </summary>
        private readonly string[] BROWSE_TYPES = new[] { DOCUMENTS, DOCUMENTS_AND_FOLDERS, FOLDERS };

        #endregion

        #region Constructors

        public DocumentAndFolderBrowseProvider(Connector connector)
        {
            _connector = connector;
        }

        #endregion

        #region IBrowse Members

        /// <summary>
        /// Declares the settings read later by GetRootNodeIdIfBlank and the browse calls. Folders
        /// is the default browse type, and an empty start path means browsing starts at the root.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings browse_settings)
        {
            browse_settings.AddListSetting(BROWSE_TYPE, "Browse Type", "Select the type of objects to browse", FOLDERS, BROWSE_TYPES);

            browse_settings.AddTextSetting(ROOT_PATH, "Start At Path", "Enter the folder path to start browsing at", TextBoxValidations.None, "");

            return true;
        }

        /// <summary>
        /// Resolves the id to browse from. A non-empty id is returned unchanged; a null or empty id
        /// becomes the Start At Path setting, or "\\" when that setting is also blank. For example,
        /// node_id "" with RootPath "\\Contracts" yields "\\Contracts", and node_id "" with
        /// RootPath "" yields "\\".
        /// </summary>
        private static string GetRootNodeIdIfBlank(IContext context, ISettings browse_settings, string node_id)
        {
            if (String.IsNullOrEmpty(node_id))
            {
                if (!String.IsNullOrEmpty(browse_settings[ROOT_PATH].Value))
                {
                    context.LogDebugMessage(LogLevel.Trace, "Using browse Start At Path value as parent id");
                    node_id = browse_settings[ROOT_PATH].Value;
                }
                else
                {
                    context.LogDebugMessage(LogLevel.Trace, "Using root node as parent id");
                    node_id = "\\";
                }
            }

            return node_id;
        }


        public async Task<GetNodeResult> GetNodeAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token)
        {
            try
            {
                // The pooled connection is disposed when this block ends, including on the early
                // return from any case.
                using (var pooledConnection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    // A blank id asks for the top node, so it is resolved to a real path before
                    // GetEntryByPath is called.
                    node_id = GetRootNodeIdIfBlank(context, browse_settings, node_id);

                    var browse_type = browse_settings[BROWSE_TYPE].Value;

                    switch (browse_type)
                    {
                        case DOCUMENTS:
                            var document_info = pooledConnection.Instance.GetEntryByPath(node_id);
                            // In Documents mode the node is returned whatever its type, but only a
                            // document is selectable.
                            var document = ConvertToBrowseNode(document_info, document_info.EntryType == EntryTypes.Document);
                            return new GetNodeResult(StatusCodes.OK, document);

                        case FOLDERS:
                            var folder_info = pooledConnection.Instance.GetEntryByPath(node_id);
                            // Series count as folders here, matching how ConvertToBrowseNode
                            // decides IsContainer.
                            var folder = ConvertToBrowseNode(folder_info, folder_info.EntryType == EntryTypes.Folder || folder_info.EntryType == EntryTypes.Series);
                            return new GetNodeResult(StatusCodes.OK, folder);

                        case DOCUMENTS_AND_FOLDERS:
                            var node_info = pooledConnection.Instance.GetEntryByPath(node_id);
                            var node = ConvertToBrowseNode(node_info, true);
                            return new GetNodeResult(StatusCodes.OK, node);

                        default:
                            // Blank and unknown browse types both give InvalidSettings, with
                            // separate messages so the log shows which case applied.
                            if (String.IsNullOrEmpty(browse_type))
                            {
                                context.LogDebugMessage(LogLevel.Information, "Browse type must not be blank");
                                return new GetNodeResult(StatusCodes.InvalidSettings, "Browse type must not be blank");
                            }

                            context.LogDebugMessage(LogLevel.Information, "Browse type '" + browse_type + "' is not supported");
                            return new GetNodeResult(StatusCodes.InvalidSettings, "Browse type '" + browse_type + "' is not supported");
                    }
                }
            }
            catch (RuntimeNotFoundException ex)
            {
                // A RuntimeNotFoundException is reported as a settings problem, not as an access
                // problem.
                return new GetNodeResult(StatusCodes.InvalidSettings, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                // Authentication failures map to AccessDenied so the host can tell credential
                // problems apart from bad settings.
                return new GetNodeResult(StatusCodes.AccessDenied, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure becomes InvalidSettings with the exception message. This catch
                // must stay after the specific ones, or they would never be reached.
                return new GetNodeResult(StatusCodes.InvalidSettings, ex.Message);
            }
        }


        public async Task<GetChildrenResult> GetChildrenAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token)
        {
            try
            {
                using (var pooledConnection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    node_id = GetRootNodeIdIfBlank(context, browse_settings, node_id);

                    var browse_type = browse_settings[BROWSE_TYPE].Value;

                    switch (browse_type)
                    {
                        case DOCUMENTS:
                            // Documents mode lists every child, folders included, so the user can
                            // still open folders, but it marks only documents as selectable.
                            var document_nodes = pooledConnection.Instance.GetFolderContents(node_id)
                                .Select(i => ConvertToBrowseNode(i, i.EntryType == EntryTypes.Document));
                            return new GetChildrenResult(StatusCodes.OK, document_nodes);

                        case FOLDERS:
                            // Folders mode drops every entry that is not a folder or a series, so
                            // documents never appear; every remaining child is selectable.
                            var folder_nodes = pooledConnection.Instance.GetFolderContents(node_id)
                                .Where(i => i.EntryType == EntryTypes.Folder || i.EntryType == EntryTypes.Series)
                                .Select(i => ConvertToBrowseNode(i, true));
                            return new GetChildrenResult(StatusCodes.OK, folder_nodes);

                        case DOCUMENTS_AND_FOLDERS:
                            // Every child is listed and every child is selectable, whatever its
                            // type.
                            var nodes = pooledConnection.Instance.GetFolderContents(node_id).Select(i => ConvertToBrowseNode(i, true));
                            return new GetChildrenResult(StatusCodes.OK, nodes);

                        default:
                            if (String.IsNullOrEmpty(browse_type))
                            {
                                context.LogDebugMessage(LogLevel.Information, "Browse type must not be blank");
                                return new GetChildrenResult(StatusCodes.InvalidSettings, "Browse type must not be blank");
                            }

                            context.LogDebugMessage(LogLevel.Information, "Browse type '" + browse_type + "' is not supported");
                            return new GetChildrenResult(StatusCodes.InvalidSettings, "Browse type '" + browse_type + "' is not supported");
                    }
                }
            }
            catch (RuntimeNotFoundException ex)
            {
                return new GetChildrenResult(StatusCodes.InvalidSettings, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                return new GetChildrenResult(StatusCodes.AccessDenied, ex.Message);
            }
            catch (Exception ex)
            {
                return new GetChildrenResult(StatusCodes.InvalidSettings, ex.Message);
            }
        }


        /// <summary>
        /// Maps a repository entry to a browse node. The full path becomes the id, so later calls
        /// can look the entry up again by path. Only folders and series are marked as containers
        /// with children, so only they can be expanded. Whether the node can be selected is decided
        /// by the caller from its browse type rule.
        /// </summary>
        static BrowseNode ConvertToBrowseNode(EntryInfo node_info, bool can_select)
        {
            var node = new BrowseNode
            {
                Id = node_info.FullPath,
                Name = node_info.Title,
                IsContainer = node_info.EntryType == EntryTypes.Folder || node_info.EntryType == EntryTypes.Series,
                HasChildren = node_info.EntryType == EntryTypes.Folder || node_info.EntryType == EntryTypes.Series,
                CanSelect = can_select
            };

            return node;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Setting keys and browse type values. The values are compared exactly in the switch
        /// statements, so renaming one changes which stored settings are recognised.
        /// </summary>
        const string BROWSE_TYPE = "BrowseType";
        const string ROOT_PATH = "RootPath";
        const string DOCUMENTS = "Documents";
        const string FOLDERS = "Folders";
        const string DOCUMENTS_AND_FOLDERS = "Documents and Folders";

        #endregion
    }
}
