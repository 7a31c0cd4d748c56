// Stand-in for the connector host's SDK: the web-service side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Actions.Download;
using PriraTor.Connectors.Sdk.Service.Actions.Lookup;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.Service
{
    /// <summary>
    /// Status of a service action's result.
    /// </summary>
    public enum StatusCodes
    {
        OK,
        CONTINUE,
        FAIL,
        UNAUTHORIZED,
        Success,
        Successful,
        Failed,
        AccessDenied,
        AuthenticationError,
        AuthenticationFailed,
        EntityNotFound,
        InvalidSettings,
        InternalServerError
    }

    /// <summary>
    /// Log levels of the service host, with the numbers of the matching LogLevel.
    /// </summary>
    public enum LogLevels
    {
        Error = LogLevel.Error,
        Debug = LogLevel.Debug
    }

    /// <summary>
    /// The result of a service action: a status and a message.
    /// </summary>
    public class ActionResult
    {
        public ActionResult(StatusCodes status, string message = null)
        {
            Status = status;
            Message = message;
        }

        public StatusCodes Status { get; }

        public string Message { get; }
    }

    /// <summary>
    /// What the host hands a service action: logging and document tools.
    /// </summary>
    public interface IContext : ILogger
    {
        IDocumentToolsBase DocumentTools { get; }
    }

    /// <summary>
    /// A web-service connector, created and driven by the host.
    /// </summary>
    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        void RegisterActions(IContext context, IConnectorActions actions);

        bool SettingDefinitions(IContext context, ISettings connection_settings);

        bool Heartbeat(IContext context);

        bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters);

        ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation);

        bool Load(IContext context);

        bool Unload(IContext context);
    }

    /// <summary>
    /// The register in which a connector names the providers of each action interface.
    /// </summary>
    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }
}

namespace PriraTor.Connectors.Sdk.Service.Authorisation
{
    /// <summary>
    /// Kinds of interactive sign-in a connector asks for.
    /// </summary>
    public enum InteractiveAuthorisationTypes
    {
        None
    }

    /// <summary>
    /// The interactive sign-in a connector asks the host for.
    /// </summary>
    public class InteractiveAuthorisationParameters
    {
        public InteractiveAuthorisationTypes Type { get; set; }
    }

    /// <summary>
    /// The signed-in client's authorisation, as the host hands it on.
    /// </summary>
    public class ClientAuthorisation
    {
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions
{
    /// <summary>
    /// Browses the repository's nodes.
    /// </summary>
    public interface IBrowse
    {
        bool SettingDefinitions(IContext context, ISettings browse_settings);

        Task<GetNodeResult> GetNodeAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);

        Task<GetChildrenResult> GetChildrenAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);
    }

    /// <summary>
    /// Downloads a node's content.
    /// </summary>
    public interface IDownload
    {
        bool SettingDefinitions(IContext context, ISettings download_settings);

        Task<GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token);
    }

    /// <summary>
    /// Supplies the values of a lookup list.
    /// </summary>
    public interface ILookup
    {
        bool SettingDefinitions(IContext context, ISettings lookup_settings);

        Task<LookupValuesResult> LookupValuesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings lookup_settings, CancellationToken cancellation_token);
    }

    /// <summary>
    /// Searches the repository's nodes.
    /// </summary>
    public interface ISearch
    {
        bool SettingDefinitions(IContext context, ISettings search_settings);

        Task<GetSearchTypesResult> GetSearchTypesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, CancellationToken cancellation_token);

        Task<SearchNodesResult> SearchNodesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, SearchQuery search_query, string parent_id, CancellationToken cancellation_token);
    }

    /// <summary>
    /// Uploads a document with the values of its upload fields.
    /// </summary>
    public interface IUpload
    {
        bool SettingDefinitions(IContext context, ISettings upload_settings);

        Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token);

        Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token);

        Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token);
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Browse
{
    /// <summary>
    /// A node of the browse tree.
    /// </summary>
    public class BrowseNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsContainer { get; set; }

        public bool HasChildren { get; set; }

        public bool CanSelect { get; set; }
    }

    /// <summary>
    /// The result of IBrowse.GetNodeAsync.
    /// </summary>
    public class GetNodeResult : ActionResult
    {
        public GetNodeResult(StatusCodes status, BrowseNode node) : base(status)
        {
            Node = node;
        }

        public GetNodeResult(StatusCodes status, string message) : base(status, message)
        {
        }

        public BrowseNode Node { get; }
    }

    /// <summary>
    /// The result of IBrowse.GetChildrenAsync.
    /// </summary>
    public class GetChildrenResult : ActionResult
    {
        public GetChildrenResult(StatusCodes status, IEnumerable<BrowseNode> nodes) : base(status)
        {
            Nodes = nodes;
        }

        public GetChildrenResult(StatusCodes status, string message) : base(status, message)
        {
        }

        public IEnumerable<BrowseNode> Nodes { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Download
{
    /// <summary>
    /// The result of IDownload.GetContentStreamAsync: the file's name and content.
    /// </summary>
    public class GetContentStreamResult : ActionResult
    {
        public GetContentStreamResult(StatusCodes status, string message) : base(status, message)
        {
        }

        public string FileName { get; set; }

        public Stream ContentStream { get; set; }

        public long ContentLength { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Lookup
{
    /// <summary>
    /// One value of a lookup list.
    /// </summary>
    public class LookupValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The result of ILookup.LookupValuesAsync.
    /// </summary>
    public class LookupValuesResult : ActionResult
    {
        public LookupValuesResult(StatusCodes status, IEnumerable<LookupValue> values) : base(status)
        {
            Values = values;
        }

        public LookupValuesResult(StatusCodes status, string message) : base(status, message)
        {
        }

        public IEnumerable<LookupValue> Values { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Search
{
    /// <summary>
    /// How a query's filters combine.
    /// </summary>
    public enum LogicalOperators
    {
        AND,
        OR
    }

    /// <summary>
    /// How a filter compares a field with its value.
    /// </summary>
    public enum FilterOperators
    {
        IsEqualTo,
        Contains,
        StartsWith,
        EndsWith
    }

    /// <summary>
    /// One condition of a search query.
    /// </summary>
    public class SearchFilter
    {
        public string FieldId { get; set; }

        public FilterOperators Operator { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A search: its type, its filters and how they combine.
    /// </summary>
    public class SearchQuery
    {
        public string TypeId { get; set; }

        public LogicalOperators Operator { get; set; }

        public List<SearchFilter> Filters { get; } = new List<SearchFilter>();
    }

    /// <summary>
    /// Types of a node property.
    /// </summary>
    public enum NodePropertyTypes
    {
        String,
        Integer
    }

    /// <summary>
    /// A property column of search results.
    /// </summary>
    public class NodeProperty
    {
        public NodeProperty(string id, string name, NodePropertyTypes type)
        {
            Id = id;
            Name = name;
            Type = type;
        }

        public string Id { get; }

        public string Name { get; }

        public NodePropertyTypes Type { get; }
    }

    /// <summary>
    /// A node found by a search, with its properties.
    /// </summary>
    public class SearchNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsContainer { get; set; }

        public bool HasChildren { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }

    /// <summary>
    /// The result of ISearch.GetSearchTypesAsync.
    /// </summary>
    public class GetSearchTypesResult : ActionResult
    {
        public GetSearchTypesResult(IEnumerable<string> search_types) : base(StatusCodes.OK)
        {
            SearchTypes = search_types;
        }

        public IEnumerable<string> SearchTypes { get; }
    }

    /// <summary>
    /// The result of ISearch.SearchNodesAsync.
    /// </summary>
    public class SearchNodesResult : ActionResult
    {
        public SearchNodesResult(StatusCodes status, IEnumerable<SearchNode> nodes, IEnumerable<NodeProperty> columns = null) : base(status)
        {
            Nodes = nodes;
            Columns = columns;
        }

        public SearchNodesResult(StatusCodes status, string message) : base(status, message)
        {
        }

        public IEnumerable<SearchNode> Nodes { get; }

        public IEnumerable<NodeProperty> Columns { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Upload
{
    /// <summary>
    /// Whether an upload field needs a value.
    /// </summary>
    public enum ValueRequiredTypes
    {
        Optional,
        Required
    }

    /// <summary>
    /// One upload field and its value.
    /// </summary>
    public interface IField
    {
        string Name { get; }

        string Value { get; }

        /// <summary>
        /// The field type chosen for the field, one of its available types.
        /// </summary>
        string SelectedType { get; }
    }

    /// <summary>
    /// Defines the built-in upload fields.
    /// </summary>
    public interface IFieldSetDefinition
    {
        List<string> AvailableFieldTypes { get; set; }

        bool AllowArbitraryFieldNameEntry { get; set; }

        void AddField(string name, string default_value, bool is_document_name, IEnumerable<string> field_types, string selected_type, int min_length, int max_length, ValueRequiredTypes value_required);
    }

    /// <summary>
    /// Defines the custom upload fields.
    /// </summary>
    public interface ICustomFields
    {
        bool Contains(string name);

        void AddField(string name, string default_value, bool is_document_name, IEnumerable<string> field_types, string selected_type, int min_length, int max_length, ValueRequiredTypes value_required);
    }

    /// <summary>
    /// The upload fields with their values.
    /// </summary>
    public interface IFieldSet
    {
        /// <summary>
        /// Every field, built-in and custom, by name.
        /// </summary>
        IReadOnlyDictionary<string, IField> Fields { get; }

        IEnumerable<IField> BuiltinFields { get; }

        IEnumerable<IField> CustomFields { get; }
    }
}
