using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PriraTor.Connectors.Host;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Core;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// A copy of the sample repository made for one test, with a connector joined to it as the
    /// example host joins it (its loader, settings and context).
    /// </summary>
    internal sealed class TestRepository : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "laserfiche-tests-" + Environment.UserName);

        static TestRepository()
        {
            Environment.SetEnvironmentVariable("LASERFICHE_REPOSITORIES", Root);
        }

        /// <param name="edit_xml">Changes the copied repository file's text, before first use.</param>
        public TestRepository(Func<string, string> edit_xml = null)
        {
            Name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Directory.CreateDirectory(Folder);
            var sample = Path.Combine(SourceRoot, "stubs", "Laserfiche", "Sample", "Demo", "repository.xml");
            File.WriteAllText(Path.Combine(Folder, "repository.xml"), (edit_xml ?? (x => x))(File.ReadAllText(sample)));
            Files = Path.Combine(Folder, "test-files");
            Directory.CreateDirectory(Files);
        }

        public string Name { get; }

        public string Folder
        {
            get { return Path.Combine(Root, Name); }
        }

        /// <summary>
        /// A folder for the test's own input and output files.
        /// </summary>
        public string Files { get; }

        public HostContext Context { get; } = new HostContext { Log = TextWriter.Null, Output = TextWriter.Null };

        public LoadedConnector Connector { get; private set; }

        /// <summary>
        /// The checkout's root folder (the one holding stubs/).
        /// </summary>
        public static string SourceRoot
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(folder, "stubs", "Laserfiche")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }

        /// <summary>
        /// Loads the connector in the given assembly and fills its connection settings for this repository.
        /// </summary>
        public LoadedConnector Join(Type connector_type, params string[] connection_values)
        {
            Connector = LoadedConnector.Load(connector_type.Assembly.Location, Context);
            LoadedConnector.Apply(Connector.ConnectionSettings, LoadedConnector.ReadPairs(
                new[] { "Server=localhost", "Repository=" + Name, "UserName=admin", "Password=admin123" }.Concat(connection_values)));
            return Connector;
        }

        /// <summary>
        /// Runs one action through the example host's runner; gives back what it printed, a line each.
        /// </summary>
        public List<string> Run(params string[] args)
        {
            var positional = new List<string>();
            var options = Program.ParseOptions(args, positional);
            var output = new StringWriter();
            Context.Output = output;
            var runner = new ActionRunner(Connector, LoadedConnector.ReadPairs(options["--set"]), options, output);
            if (Connector.Service != null)
                runner.RunService(positional);
            else
                runner.RunClient(positional);
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Runs the service's upload with "Name=Value" built-in fields, "--custom"/"--set" pairs passed as they are.
        /// </summary>
        public List<string> Upload(string file, params string[] fields)
        {
            var args = new List<string> { "upload", file };
            foreach (var field in fields)
                args.AddRange(field.StartsWith("--") ? field.Split(new[] { ' ' }, 2) : new[] { "--field", field });
            return Run(args.ToArray());
        }

        /// <summary>
        /// The settings a provider defines, with KEY=VALUE pairs set.
        /// </summary>
        public Settings SettingsOf(object provider, params string[] values)
        {
            var settings = Connector.DefineSettings(provider);
            LoadedConnector.Apply(settings, LoadedConnector.ReadPairs(values));
            return settings;
        }

        /// <summary>
        /// The stored entry with the given full path, read from the repository's file.
        /// </summary>
        public XElement StoredEntry(string path)
        {
            var entries = XDocument.Load(Path.Combine(Folder, "repository.xml")).Root.Elements("Entry").ToList();
            XElement entry = entries.Single(e => (string)e.Attribute("Id") == "1");
            foreach (var name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                entry = entries.SingleOrDefault(e => (string)e.Attribute("ParentId") == (string)entry.Attribute("Id") && string.Equals((string)e.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            return entry;
        }

        /// <summary>
        /// A multi-page TIFF with one line of words drawn on each page.
        /// </summary>
        public string MakeTiff(string name, params string[] page_texts)
        {
            var path = Path.Combine(Files, name);
            for (int i = 0; i < page_texts.Length; i++)
            {
                var page_path = i == 0 ? path : Path.Combine(Files, "page.tif");
                using (var bitmap = new Bitmap(1400, 300))
                using (var font = new Font(FontFamily.GenericSansSerif, 60, GraphicsUnit.Pixel))
                {
                    bitmap.SetResolution(200, 200);
                    var graphics = Graphics.FromImage(bitmap);
                    graphics.Clear(Color.White);
                    graphics.DrawString(page_texts[i], font, Brushes.Black, 40, 100);
                    graphics.Dispose();
                    bitmap.Save(page_path, ImageFormat.Tiff);
                }
                if (i > 0)
                    new DocumentTools().MergeDocuments(page_path, path, MergeActions.AppendPages);
            }
            return path;
        }

        public string MakeText(string name, string text)
        {
            var path = Path.Combine(Files, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Connector?.Unload();
        }
    }
}
