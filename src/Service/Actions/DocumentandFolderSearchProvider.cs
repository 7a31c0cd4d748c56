/*
 * Exposes a search action that finds repository documents and folders through a connector
 * connection. SettingDefinitions declares the search-type list, the parent-folder path and the
 * result cap. GetSearchTypesAsync offers the same three type labels that SearchNodesAsync later
 * matches against the query's TypeId. SearchNodesAsync opens a connection for each call and builds
 * an AND group holding an optional folder scope and a nested group of Name/Text field filters. It
 * then runs the search and maps each returned entry to a SearchNode through ConvertToSearchNode,
 * reporting failures as status-coded results instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Laserfiche.Library.Search;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    /// <summary>
    /// Search for Laserfiche documents and folders
    /// </summary>
    [ActionDescriptor("DocumentAndFolder", "Search for Documents and Folders", Description = "Search for documents and/or folders.")]
    class DocumentAndFolderSearchProvider : ISearch
    {
        /// <summary>
        /// Setting keys; SearchNodesAsync reads MAX_RESULTS and PARENT_FOLDER back from
        /// search_settings under these exact names.
        /// </summary>
        private const string SEARCH_TYPE = "SearchType";
        private const string PARENT_FOLDER = "ParentFolder";
        private const string MAX_RESULTS = "MaxResults";

        /// <summary>
        /// These labels are both the list-setting choices and the case labels in SearchNodesAsync,
        /// so renaming one breaks matching unless both stay equal.
        /// </summary>
        private const string DOCUMENTS = "Documents";
        private const string DOCUMENTS_AND_FOLDERS = "Documents and Folders";
        private const string FOLDERS = "Folders"; 

        private readonly Connector _connector;
        private readonly string[] SEARCH_TYPES = {DOCUMENTS, DOCUMENTS_AND_FOLDERS, FOLDERS  };

        public DocumentAndFolderSearchProvider(Connector connector)
        {
            // The connector is kept for the object's lifetime, but each search gets its own
            // connection, which is disposed when the search ends.
            _connector = connector;
        }

        /// <summary>
        /// Provide a list of search settings defined by your connector
        /// Definitions allow the scan application to know what settings are required for
        /// your action and customise the properties grid accordingly.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="search_settings">Setting container to add search settings for your action</param>
        /// <returns></returns>
        public bool SettingDefinitions(IContext context, ISettings search_settings)
        {
            // The default "Documents and Folders" must be one of SEARCH_TYPES for the list setting
            // to offer it.
            search_settings.AddListSetting(SEARCH_TYPE, "Search Type", "The type of objects to search for", DOCUMENTS_AND_FOLDERS, SEARCH_TYPES);
            search_settings.AddTextSetting(PARENT_FOLDER, "Parent Folder", "The path of the folder to search within, or leave blank to search the entire repository", TextBoxValidations.None, "");
            search_settings.AddTextSetting(MAX_RESULTS, "Max Results", "Specify the maximum number of results that search can return", TextBoxValidations.Integer, "200");

            return true;
        }

        public async Task<GetSearchTypesResult> GetSearchTypesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, CancellationToken cancellation_token)
        {
            // Wraps the shared array in a task without copying it, so callers see the same
            // instance the switch cases are built from.
            return new GetSearchTypesResult(await Task.Run(() => SEARCH_TYPES));
        }

        public async Task<SearchNodesResult> SearchNodesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, SearchQuery search_query, string parent_id, CancellationToken cancellation_token)
        {
            try
            {
                // Every return inside this block, including the early failure returns, disposes
                // the connection on the way out.
                using (var connection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    // Maximum Results
                    var maxResults = search_settings[MAX_RESULTS].ValueAsInt32(200);

                    var searchFilter = new GroupSearchFilter();
                    searchFilter.Operator = GroupSearchLogicalOperators.And;

                    // A parent_id from the caller takes precedence, and the ParentFolder setting
                    // is consulted only when parent_id is null or empty.
                    if (!string.IsNullOrEmpty(parent_id))
                    {
                        context.LogDebugMessage(LogLevel.Debug, $"Resolve path for parent entry id {parent_id}");
                        // A non-numeric id makes int.Parse throw FormatException, which the final
                        // catch logs and turns into a Failed result.
                        var folderId = int.Parse(parent_id);
                        var parentEntry = connection.Instance.GetEntryById(folderId);

                        searchFilter.Items.Add(new WithinFolderSearchFilter(parentEntry.FullPath));
                    }
                    // Specify Parent Folder
                    else if (!string.IsNullOrEmpty(search_settings[PARENT_FOLDER].Value))
                    {
                        var parentFolder = search_settings[PARENT_FOLDER].Value;
                        searchFilter.Items.Add(new WithinFolderSearchFilter(parentFolder));
                    }

                    
                    // Query Type
                    var entryNameSearchTypes = new List<EntryNameSearchTypes>();
                    // The type is checked before any field filters are built, so an unknown TypeId
                    // fails without a search being run.
                    switch (search_query.TypeId)
                    {
                        case DOCUMENTS:
                            entryNameSearchTypes.Add(EntryNameSearchTypes.Document);
                            break;
                        case FOLDERS:
                            entryNameSearchTypes.Add(EntryNameSearchTypes.Folder);
                            break;
                        case DOCUMENTS_AND_FOLDERS:
                            entryNameSearchTypes.Add(EntryNameSearchTypes.Document);
                            entryNameSearchTypes.Add(EntryNameSearchTypes.Folder);
                            break;
                        default:
                            return new SearchNodesResult(StatusCodes.Failed, $"Search type '{search_query.TypeId}' is not supported");
                    }
                   

                    // Fields
                    var searchFieldsFilter = new GroupSearchFilter();
                    // Only the nested field group follows the query's AND/OR choice, while the
                    // outer group always ANDs it with the folder scope. For example, an OR query
                    // of Name and Text still stays inside the chosen folder.
                    searchFieldsFilter.Operator = (search_query.Operator == LogicalOperators.AND) ? GroupSearchLogicalOperators.And : GroupSearchLogicalOperators.Or;
                    searchFilter.Items.Add(searchFieldsFilter);

                    // The first unsupported operator or field ends the whole call with Failed,
                    // discarding any filters already added.
                    foreach (var filter in search_query.Filters)
                    {
                        string value;
                        switch (filter.Operator)
                        {

                            case FilterOperators.IsEqualTo:
                                value = filter.Value;
                                break;
                            case FilterOperators.Contains:
                                // Wraps the value in wildcards and collapses a doubled one. For
                                // example, "abc*" becomes "*abc**" and then "*abc*", and an empty
                                // value becomes "**" and then "*".
                                value = ("*" + filter.Value + "*").Replace("**", "*");
                                break;
                            case FilterOperators.EndsWith:
                                value = "*" + filter.Value;
                                break;
                            case FilterOperators.StartsWith:
                                value = filter.Value + "*";
                                break;
                            default:
                                return new SearchNodesResult(StatusCodes.Failed, $"Search filter operator '{filter.Operator}' is not supported");
                        }

                        switch (filter.FieldId)
                        {
                            case "Name":
                                // The search type list only constrains Name filters. A Text filter
                                // carries no entry type, so it is not limited to documents or
                                // folders by this code.
                                searchFieldsFilter.Items.Add(new EntryNameSearchFilter(value, entryNameSearchTypes));
                                break;
                            case "Text":
                                searchFieldsFilter.Items.Add(new TextSearchFilter(value));
                                break;
                            default:
                                return new SearchNodesResult(StatusCodes.Failed, $"Search field '{filter.FieldId}' is not supported");

                        }
                    }

                    var entries = connection.Instance.Search(searchFilter, maxResults);
                    // If Search returns null, searchResults stays null and is passed on as null
                    // rather than as an empty sequence.
                    var searchResults = entries?.Select(ConvertToSearchNode);


                    // The column ids "Name" and "Id" match keys that ConvertToSearchNode puts in
                    // each node's Properties.
                    var columns = new List<NodeProperty>();
                    columns.Add(new NodeProperty("Name", "Name", NodePropertyTypes.String));
                    columns.Add(new NodeProperty("Id", "ID", NodePropertyTypes.Integer));

                    return new SearchNodesResult(StatusCodes.Successful, searchResults, columns);
                }
            }
            catch (RuntimeNotFoundException rnf)
            {
                return new SearchNodesResult(StatusCodes.Failed, rnf.Message);
            }
            catch (AuthenticationException ae)
            {
                return new SearchNodesResult(StatusCodes.AccessDenied, ae.Message);
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e);
                return new SearchNodesResult(StatusCodes.Failed, e.Message);
            }
        }

        /// <summary>
        /// Folder and Series entries are both treated as containers. HasChildren is set from the
        /// entry type alone, so an empty folder is still reported as having children. EntryType is
        /// lowercased, so Folder is stored as "folder".
        /// </summary>
        private static SearchNode ConvertToSearchNode(EntryInfo entry_info)
            => new SearchNode
            {
                Id = entry_info.ID.ToString(),
                Name = entry_info.Title,
                IsContainer = entry_info.EntryType == EntryTypes.Folder || entry_info.EntryType == EntryTypes.Series,
                HasChildren = entry_info.EntryType == EntryTypes.Folder || entry_info.EntryType == EntryTypes.Series,
                Properties = new Dictionary<string, string>
                {
                    { "Id", entry_info.ID.ToString() },
                    { "Name", entry_info.Title },
                    { "FullPath", entry_info.FullPath },
                    { "EntryType", entry_info.EntryType.ToString().ToLower() }
                }
            };

    }
}
