// Example host: runs one action of a connector from the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Host
{
    /// <summary>
    /// mono ConnectorHost.exe --connector PATH --connection FILE [--set KEY=VALUE]... [--placeholder NAME=VALUE]...
    /// [--secure-placeholder NAME=VALUE]... ACTION [ARGS]
    /// </summary>
    public static class Program
    {
        private const string USAGE = @"usage: ConnectorHost.exe --connector PATH --connection FILE [--set KEY=VALUE]... [--placeholder NAME=VALUE]... [--secure-placeholder NAME=VALUE]... ACTION [ARGS]
service actions: check-auth | browse [NODE_ID] | download NODE_ID OUT_DIR | lookup ID | search-types
  | search TYPE AND|OR [FIELD OPERATOR VALUE]... [--parent ENTRY_ID] | upload FILE [--field NAME=VALUE]... [--custom NAME:TYPE=VALUE]...
client actions: import TARGET_DIR | output FILE [--previous-folder PATH] | kfi-browse | upload FILE | browse-setting ACTION_NAME SETTING_ID";

        private static readonly string[] VALUE_OPTIONS = { "--connector", "--connection", "--set", "--placeholder", "--secure-placeholder", "--field", "--custom", "--parent", "--previous-folder" };

        /// <summary>
        /// Splits the command line into options (each with its values) and positional arguments.
        /// </summary>
        public static Dictionary<string, List<string>> ParseOptions(string[] args, List<string> positional)
        {
            var options = VALUE_OPTIONS.ToDictionary(o => o, o => new List<string>());
            for (int i = 0; i < args.Length; i++)
            {
                if (options.ContainsKey(args[i]) && i + 1 < args.Length)
                    options[args[i]].Add(args[++i]);
                else
                    positional.Add(args[i]);
            }
            return options;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            var positional = new List<string>();
            var options = ParseOptions(args, positional);
            if (positional.Count == 0 || options["--connector"].Count != 1 || options["--connection"].Count != 1)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }

            var context = new HostContext();
            foreach (var pair in options["--placeholder"].Select(LoadedConnector.ParsePair))
                context.Placeholders[pair.Key] = pair.Value;
            foreach (var pair in options["--secure-placeholder"].Select(LoadedConnector.ParsePair))
                context.SecurePlaceholders[pair.Key] = pair.Value;

            LoadedConnector connector = null;
            try
            {
                connector = LoadedConnector.Load(options["--connector"][0], context);
                LoadedConnector.Apply(connector.ConnectionSettings, LoadedConnector.ReadPairs(File.ReadAllLines(options["--connection"][0])));
                var runner = new ActionRunner(connector, LoadedConnector.ReadPairs(options["--set"]), options, Console.Out);
                return connector.Service != null ? runner.RunService(positional) : runner.RunClient(positional);
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                Console.Out.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                return 1;
            }
            finally
            {
                connector?.Unload();
            }
        }
    }

    /// <summary>
    /// Runs one action of a loaded connector and prints what it gives back.
    /// </summary>
    public class ActionRunner
    {
        private readonly LoadedConnector _connector;
        private readonly List<KeyValuePair<string, string>> _actionValues;
        private readonly Dictionary<string, List<string>> _options;
        private readonly TextWriter _output;

        public ActionRunner(LoadedConnector connector, List<KeyValuePair<string, string>> action_values, Dictionary<string, List<string>> options, TextWriter output)
        {
            _connector = connector;
            _actionValues = action_values;
            _options = options;
            _output = output;
        }

        private HostContext Context
        {
            get { return _connector.Context; }
        }

        /// <summary>
        /// The provider's settings, defined by it and filled from --set.
        /// </summary>
        private Settings SettingsOf(object provider)
        {
            var settings = _connector.DefineSettings(provider);
            LoadedConnector.Apply(settings, _actionValues);
            return settings;
        }

        private int Print(object result, string message = null)
        {
            _output.WriteLine("result: " + result);
            if (!string.IsNullOrEmpty(message))
                _output.WriteLine("message: " + message);
            return 0;
        }

        private void PrintReferences(IDocumentReferenceCollection references)
        {
            foreach (var reference in references)
                _output.WriteLine($"reference: {reference.Id} | {reference.Name} | {reference.InternalValue} | {reference.Type}");
        }

        #region Service Actions

        public int RunService(List<string> args)
        {
            var connection = _connector.ConnectionSettings;
            var auth = new ClientAuthorisation();
            var none = CancellationToken.None;
            switch (args[0])
            {
                case "check-auth":
                    {
                        var result = _connector.Service.CheckUserAuth(Context, connection, auth);
                        return Print(result.Status, result.Message);
                    }
                case "browse":
                    {
                        var provider = _connector.Actions.Create<IBrowse>();
                        var settings = SettingsOf(provider);
                        var node_id = args.ElementAtOrDefault(1) ?? "";
                        var node = provider.GetNodeAsync(Context, connection, auth, settings, node_id, none).Result;
                        Print(node.Status, node.Message);
                        if (node.Node == null)
                            return 0;
                        PrintNode("node", node.Node);
                        var children = provider.GetChildrenAsync(Context, connection, auth, settings, node_id, none).Result;
                        Print(children.Status, children.Message);
                        foreach (var child in children.Nodes ?? Enumerable.Empty<Sdk.Service.Actions.Browse.BrowseNode>())
                            PrintNode("child", child);
                        return 0;
                    }
                case "download":
                    {
                        var provider = _connector.Actions.Create<IDownload>();
                        var result = provider.GetContentStreamAsync(Context, connection, auth, SettingsOf(provider), args[1], none).Result;
                        Print(result.Status, result.Message);
                        if (result.ContentStream != null)
                        {
                            var path = Path.Combine(args[2], result.FileName);
                            using (var file = File.Create(path))
                                result.ContentStream.CopyTo(file);
                            _output.WriteLine($"file: {path} ({new FileInfo(path).Length} bytes, ContentLength {result.ContentLength})");
                        }
                        return 0;
                    }
                case "lookup":
                    {
                        var provider = _connector.Actions.Create<ILookup>(args[1]);
                        var result = provider.LookupValuesAsync(Context, connection, auth, SettingsOf(provider), none).Result;
                        Print(result.Status, result.Message);
                        foreach (var value in result.Values ?? Enumerable.Empty<Sdk.Service.Actions.Lookup.LookupValue>())
                            _output.WriteLine($"value: {value.Name} | {value.Value}");
                        return 0;
                    }
                case "search-types":
                    {
                        var provider = _connector.Actions.Create<ISearch>();
                        var result = provider.GetSearchTypesAsync(Context, connection, auth, SettingsOf(provider), none).Result;
                        Print(result.Status, result.Message);
                        foreach (var type in result.SearchTypes)
                            _output.WriteLine("type: " + type);
                        return 0;
                    }
                case "search":
                    {
                        var provider = _connector.Actions.Create<ISearch>();
                        var query = new SearchQuery { TypeId = args[1], Operator = (LogicalOperators)Enum.Parse(typeof(LogicalOperators), args[2], true) };
                        for (int i = 3; i + 2 < args.Count; i += 3)
                            query.Filters.Add(new SearchFilter { FieldId = args[i], Operator = (FilterOperators)Enum.Parse(typeof(FilterOperators), args[i + 1], true), Value = args[i + 2] });
                        var result = provider.SearchNodesAsync(Context, connection, auth, SettingsOf(provider), query, _options["--parent"].LastOrDefault(), none).Result;
                        Print(result.Status, result.Message);
                        if (result.Columns != null)
                            _output.WriteLine("columns: " + string.Join(" | ", result.Columns.Select(c => $"{c.Id}={c.Name}")));
                        foreach (var node in result.Nodes ?? Enumerable.Empty<SearchNode>())
                            _output.WriteLine("found: " + string.Join(" | ", node.Properties.Select(p => $"{p.Key}={p.Value}")));
                        return 0;
                    }
                case "upload":
                    {
                        var provider = _connector.Actions.Create<IUpload>();
                        var settings = SettingsOf(provider);
                        var fields = new UploadFieldSet();
                        var result = provider.GetBuiltinUploadFieldsAsync(Context, connection, auth, settings, fields, none).Result;
                        foreach (var pair in _options["--field"].Select(LoadedConnector.ParsePair))
                            fields.SetBuiltinValue(pair.Key, pair.Value);
                        if (!string.IsNullOrEmpty(fields.Fields["Template"].Value))
                        {
                            result = provider.GetCustomUploadFieldsAsync(Context, connection, auth, settings, fields, fields, none).Result;
                            if (result.Status != Sdk.Service.StatusCodes.Success)
                                return Print(result.Status, result.Message);
                        }
                        foreach (var pair in _options["--custom"].Select(LoadedConnector.ParsePair))
                        {
                            var name_type = pair.Key.Split(new[] { ':' }, 2);
                            fields.SetCustomValue(name_type[0], name_type.ElementAtOrDefault(1), pair.Value);
                        }
                        var references = new DocumentReferenceCollection();
                        result = provider.UploadDocumentAsync(Context, connection, auth, settings, fields, args[1], null, references, none).Result;
                        Print(result.Status, result.Message);
                        PrintReferences(references);
                        return 0;
                    }
                default:
                    throw new ArgumentException($"Unknown service action '{args[0]}'");
            }
        }

        private void PrintNode(string label, Sdk.Service.Actions.Browse.BrowseNode node)
        {
            _output.WriteLine($"{label}: {node.Id} | {node.Name} | {(node.IsContainer ? "container" : "item")} | {(node.CanSelect ? "selectable" : "not selectable")}");
        }

        #endregion

        #region Client Actions

        public int RunClient(List<string> args)
        {
            var connection = _connector.ConnectionSettings;
            var references = new DocumentReferenceCollection();
            switch (args[0])
            {
                case "import":
                    {
                        var provider = _connector.Actions.Create<IJobImportDocument>();
                        var result = provider.ImportDocument(Context, connection, SettingsOf(provider), new string[0], new string[0], args[1], out var path, references);
                        Print(result);
                        _output.WriteLine("path: " + path);
                        PrintReferences(references);
                        return 0;
                    }
                case "output":
                    {
                        foreach (var folder in _options["--previous-folder"])
                            Context.PreviousDocumentReferences.Add("FOLDER", "Folder", folder, folder, folder, DocumentReferenceTypes.Folder);
                        var provider = _connector.Actions.Create<IJobOutputDocument>();
                        Print(provider.OutputDocument(Context, connection, SettingsOf(provider), args[1], references, null));
                        PrintReferences(references);
                        return 0;
                    }
                case "kfi-browse":
                    {
                        var provider = _connector.Actions.Create<IKfiBrowse>();
                        var display_values = new List<string>();
                        Print(provider.ShowBrowseDialog(Context, connection, SettingsOf(provider), display_values, new List<string>()));
                        foreach (var value in display_values)
                            _output.WriteLine("value: " + value);
                        return 0;
                    }
                case "upload":
                    {
                        var provider = _connector.Actions.Create<IUploadDocument>();
                        Print(provider.UploadDocument(Context, connection, SettingsOf(provider), args[1], references, null));
                        PrintReferences(references);
                        return 0;
                    }
                case "browse-setting":
                    {
                        var provider = CreateClientProvider(args[1]);
                        var browse = SettingsOf(provider).Browse(Context, connection, args[2]);
                        _output.WriteLine(browse.Cancel ? "cancelled" : "value: " + browse.NewValue);
                        return 0;
                    }
                default:
                    throw new ArgumentException($"Unknown client action '{args[0]}'");
            }
        }

        private object CreateClientProvider(string action_name)
        {
            switch (action_name)
            {
                case "import":
                    return _connector.Actions.Create<IJobImportDocument>();
                case "output":
                    return _connector.Actions.Create<IJobOutputDocument>();
                case "kfi-browse":
                    return _connector.Actions.Create<IKfiBrowse>();
                case "upload":
                    return _connector.Actions.Create<IUploadDocument>();
                default:
                    throw new ArgumentException($"Unknown client action '{action_name}'");
            }
        }

        #endregion
    }
}
