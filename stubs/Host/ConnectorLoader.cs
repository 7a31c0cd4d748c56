// Example host: loads a connector assembly and joins its connector as a host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Sdk;

namespace PriraTor.Connectors.Host
{
    /// <summary>
    /// A connector created from its assembly: loaded, its connection settings defined and its actions registered.
    /// </summary>
    public class LoadedConnector
    {
        public object Connector { get; private set; }

        public HostContext Context { get; private set; }

        public Settings ConnectionSettings { get; } = new Settings();

        public ActionRegister Actions { get; } = new ActionRegister();

        public Sdk.Service.IConnector Service
        {
            get { return Connector as Sdk.Service.IConnector; }
        }

        public Sdk.Client.IConnector Client
        {
            get { return Connector as Sdk.Client.IConnector; }
        }

        /// <summary>
        /// Finds the assembly's IConnector class by reflection, creates it, then calls Load,
        /// SettingDefinitions and RegisterActions.
        /// </summary>
        public static LoadedConnector Load(string assembly_path, HostContext context)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(assembly_path));
            var type = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract
                && (typeof(Sdk.Service.IConnector).IsAssignableFrom(t) || typeof(Sdk.Client.IConnector).IsAssignableFrom(t)))
                ?? throw new InvalidOperationException($"No connector class in '{assembly_path}'");

            var loaded = new LoadedConnector { Connector = Activator.CreateInstance(type, true), Context = context };
            if (loaded.Service != null)
            {
                if (!loaded.Service.Load(context))
                    throw new InvalidOperationException("The connector refused to load");
                loaded.Service.SettingDefinitions(context, loaded.ConnectionSettings);
                loaded.Service.RegisterActions(context, loaded.Actions);
            }
            else
            {
                if (loaded.Client.Load(context) != Sdk.Client.ActionResult.Success)
                    throw new InvalidOperationException("The connector refused to load");
                loaded.Client.SettingDefinitions(context, loaded.ConnectionSettings);
                loaded.Client.RegisterActions(context, loaded.Actions);
            }
            return loaded;
        }

        /// <summary>
        /// The settings an action provider defines, through its SettingDefinitions.
        /// </summary>
        public Settings DefineSettings(object provider)
        {
            var settings = new Settings();
            var method = provider.GetType().GetInterfaces().Select(i => i.GetMethod("SettingDefinitions")).First(m => m != null);
            method.Invoke(provider, new object[] { Context, settings });
            return settings;
        }

        public void Unload()
        {
            if (Service != null)
                Service.Unload(Context);
            else
                Client.Unload(Context);
        }

        /// <summary>
        /// Sets settings from KEY=VALUE pairs; an unknown key throws.
        /// </summary>
        public static void Apply(Settings settings, IEnumerable<KeyValuePair<string, string>> values)
        {
            foreach (var pair in values)
            {
                var setting = settings.Find(pair.Key) ?? throw new ArgumentException($"Unknown setting '{pair.Key}'; defined: {string.Join(", ", settings.All.Select(s => s.Id))}");
                setting.Value = pair.Value;
            }
        }

        /// <summary>
        /// Reads KEY=VALUE lines; blank lines and lines starting with # are skipped.
        /// </summary>
        public static List<KeyValuePair<string, string>> ReadPairs(IEnumerable<string> lines)
        {
            return lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(ParsePair).ToList();
        }

        public static KeyValuePair<string, string> ParsePair(string text)
        {
            int index = text.IndexOf('=');
            if (index <= 0)
                throw new ArgumentException($"Expected KEY=VALUE, got '{text}'");
            return new KeyValuePair<string, string>(text.Substring(0, index).Trim(), text.Substring(index + 1));
        }
    }
}
