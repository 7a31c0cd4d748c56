// Stand-in for the Laserfiche SDK and server: the repository data, kept in one XML file per
// repository (repository.xml) with page images and electronic files in its files/ subfolder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.RepositoryAccess
{
    #region Data
    #pragma warning disable CS0649 // fields set by XmlMapper

    // [XmlItem] fields are stored as child elements (a list: one each), other fields as attributes.
    internal sealed class XmlItemAttribute : Attribute { public readonly string Name; public XmlItemAttribute(string name) { Name = name; } }

    internal sealed class RepositoryData
    {
        public string Name = "";
        [XmlItem("User")] public List<UserData> Users = new List<UserData>();
        [XmlItem("WindowsAccount")] public List<string> WindowsAccounts = new List<string>();
        [XmlItem("Volume")] public List<VolumeData> Volumes = new List<VolumeData>();
        [XmlItem("Tag")] public List<TagData> Tags = new List<TagData>();
        [XmlItem("LinkType")] public List<LinkTypeData> LinkTypes = new List<LinkTypeData>();
        [XmlItem("Template")] public List<TemplateData> Templates = new List<TemplateData>();
        [XmlItem("Entry")] public List<EntryData> Entries = new List<EntryData>();

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal EntryData Get(int entry_id) => Entries.FirstOrDefault(e => e.Id == entry_id) ?? throw Fail($"Entry {entry_id} not found.");

        internal EntryData Child(int parent_id, string name) => Entries.FirstOrDefault(e => e.ParentId == parent_id && e.Id != parent_id && Same(e.Name, name));

        internal EntryData GetByPath(string entry_path)
        {
            var entry = Get(1);
            foreach (var name in (entry_path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                entry = Child(entry.Id, name) ?? throw Fail($"Entry '{entry_path}' not found.");
            }
            return entry;
        }

        internal string PathOf(EntryData entry)
        {
            var names = new List<string>();
            for (var e = entry; e.Id != 1; e = Get(e.ParentId)) names.Insert(0, e.Name);
            return "\\" + string.Join("\\", names);
        }

        internal bool IsBelow(EntryData entry, int folder_id, bool any_depth)
        {
            for (var e = entry; e.Id != 1; e = Get(e.ParentId))
            {
                if (e.ParentId == folder_id) return true;
                if (!any_depth) break;
            }
            return false;
        }

        internal EntryData GetContainer(int folder_id)
        {
            var entry = Get(folder_id);
            return entry.IsContainer ? entry : throw Fail($"Entry '{PathOf(entry)}' is not a folder.");
        }

        internal TemplateData GetTemplate(string name) => Templates.FirstOrDefault(t => Same(t.Name, name)) ?? throw Fail($"Template '{name}' not found.");

        internal EntryData AddEntry(EntryData parent, string name, EntryNameOption option, EntryType type, string volume)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny("\\/:*?\"<>|".ToCharArray()) >= 0) throw Fail($"'{name}' is not a valid entry name.");
            var free_name = name;
            for (var n = 2; Child(parent.Id, free_name) != null; n++)
            {
                if (option != EntryNameOption.AutoRename) throw Fail($"An entry named '{name}' already exists in '{PathOf(parent)}'.");
                free_name = $"{name} ({n})";
            }
            var entry = new EntryData { Id = Entries.Max(e => e.Id) + 1, ParentId = parent.Id, Type = type, Name = free_name, Volume = volume };
            Entries.Add(entry);
            return entry;
        }
    }

    internal sealed class UserData { public string Name = "", Password = ""; }

    internal sealed class VolumeData { public string Name = ""; public bool Writable; }

    internal sealed class TagData { public string Name = "", Description = ""; public bool Secure; }

    internal sealed class LinkTypeData { public int Id; public string SourceLabel = "", TargetLabel = ""; }

    internal sealed class TemplateData { public string Name = ""; [XmlItem("Field")] public List<FieldData> Fields = new List<FieldData>(); }

    internal sealed class FieldData
    {
        public string Name = "";
        public FieldType Type;
        public int Length;
        public bool Required, MultiValue;
        public string Constraint = "", ConstraintError = "", DefaultValue = "";
        [XmlItem("Item")] public List<string> Items = new List<string>();
    }

    internal sealed class EntryData
    {
        public int Id, ParentId;
        public EntryType Type;
        public string Name = "", Volume = "", Template = "", CheckedOutBy = "";
        public bool VersionControlled;
        public int Version;
        public string EdocFile = "", MimeType = "", Extension = "";
        [XmlItem("Field")] public List<FieldValueData> Fields = new List<FieldValueData>();
        [XmlItem("Tag")] public List<TagAssignmentData> Tags = new List<TagAssignmentData>();
        [XmlItem("Link")] public List<LinkData> Links = new List<LinkData>();
        [XmlItem("Page")] public List<PageData> Pages = new List<PageData>();

        internal bool IsContainer => Type == EntryType.Folder || Type == EntryType.Series;

        internal string DocumentMimeType => Type != EntryType.Document ? "" : EdocFile != "" ? MimeType : Pages.Count > 0 ? "image/tiff" : "";
    }

    internal sealed class FieldValueData { public string Name = ""; [XmlItem("Value")] public List<string> Values = new List<string>(); }

    internal sealed class TagAssignmentData { public string Name = "", Comment = ""; }

    internal sealed class LinkData { public int Type, Target; public string Comment = ""; }

    internal sealed class PageData { public string File = ""; public bool HasText; [XmlItem("Text")] public string Text = ""; }
    #pragma warning restore CS0649

    #endregion

    #region XML mapping

    internal static class XmlMapper
    {
        public static XElement ToXml(object obj, string element_name)
        {
            var element = new XElement(element_name);
            foreach (var field in obj.GetType().GetFields())
            {
                var value = field.GetValue(obj);
                var item = field.GetCustomAttribute<XmlItemAttribute>();
                if (item == null && !(value == null || Equals(value, "") || Equals(value, false) || Equals(value, 0)))
                {
                    element.Add(new XAttribute(field.Name, value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                else if (item != null && value is string text && text != "") element.Add(new XElement(item.Name, text));
                else if (item != null && value is IList list)
                {
                    foreach (var child in list) element.Add(child is string s ? new XElement(item.Name, s) : ToXml(child, item.Name));
                }
            }
            return element;
        }

        public static object FromXml(Type type, XElement element)
        {
            var obj = Activator.CreateInstance(type);
            foreach (var field in type.GetFields())
            {
                var item = field.GetCustomAttribute<XmlItemAttribute>();
                var value = element.Attribute(field.Name)?.Value;
                var field_type = field.FieldType;
                if (item == null && value != null)
                {
                    field.SetValue(obj, field_type == typeof(string) ? value : field_type == typeof(bool) ? XmlConvert.ToBoolean(value.Trim().ToLowerInvariant())
                        : field_type.IsEnum ? Enum.Parse(field_type, value, true) : (object)int.Parse(value, CultureInfo.InvariantCulture));
                }
                else if (item != null && field_type == typeof(string)) field.SetValue(obj, element.Element(item.Name)?.Value ?? "");
                else if (item != null)
                {
                    var item_type = field_type.GetGenericArguments()[0];
                    foreach (var child in element.Elements(item.Name)) ((IList)field.GetValue(obj)).Add(item_type == typeof(string) ? child.Value : FromXml(item_type, child));
                }
            }
            return obj;
        }
    }

    #endregion

    #region Store

    // One repository on disk, shared by the process's sessions; each write saves the file at once.
    internal sealed class RepositoryStore
    {
        private static readonly Dictionary<string, RepositoryStore> stores = new Dictionary<string, RepositoryStore>();
        private readonly string data_file, files_folder;
        private RepositoryData data;
        private DateTime stamp;
        private long length;

        private RepositoryStore(string folder)
        {
            data_file = Path.Combine(folder, "repository.xml");
            files_folder = Path.Combine(folder, "files");
        }

        // A repository is a subfolder of LASERFICHE_REPOSITORIES (default: laserfiche-repositories in the temp folder).
        public static RepositoryStore Open(string repository_name)
        {
            var root = Environment.GetEnvironmentVariable("LASERFICHE_REPOSITORIES");
            root = string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "laserfiche-repositories") : root;
            var found = string.IsNullOrEmpty(repository_name) || !Directory.Exists(root) ? null : Directory.GetDirectories(root)
                .Where(d => RepositoryData.Same(Path.GetFileName(d), repository_name) && File.Exists(Path.Combine(d, "repository.xml")))
                .OrderBy(d => Path.GetFileName(d) == repository_name ? 0 : 1).FirstOrDefault();
            if (found == null) throw Fail($"Repository '{repository_name}' not found.");
            lock (stores)
            {
                var key = Path.GetFullPath(found);
                if (!stores.TryGetValue(key, out var store)) stores[key] = store = new RepositoryStore(key);
                return store;
            }
        }

        // Reads and writes reload the file first when another process has changed it.
        public T Read<T>(Func<RepositoryData, T> reader)
        {
            lock (this)
            {
                Refresh();
                return reader(data);
            }
        }

        // Saves at once; a writer that throws changes nothing (the file is reloaded).
        public T Write<T>(Func<RepositoryData, T> writer)
        {
            lock (this)
            {
                Refresh();
                try
                {
                    var result = writer(data);
                    using (var xml_writer = XmlWriter.Create(data_file, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                    {
                        new XDocument(XmlMapper.ToXml(data, "Repository")).Save(xml_writer);
                    }
                    Remember(new FileInfo(data_file));
                    return result;
                }
                catch
                {
                    data = null;
                    throw;
                }
            }
        }

        public string NewFileName(int entry_id, string extension)
        {
            Directory.CreateDirectory(files_folder);
            return $"{entry_id}-{Guid.NewGuid():N}{extension}";
        }

        public string FilePath(string file_name) => Path.Combine(files_folder, file_name);

        public void DeleteFiles(IEnumerable<string> file_names)
        {
            foreach (var file_name in file_names.Where(f => !string.IsNullOrEmpty(f)))
            {
                try { File.Delete(FilePath(file_name)); }
                catch (IOException) { }
            }
        }

        private void Refresh()
        {
            var info = new FileInfo(data_file);
            if (!info.Exists) throw Fail($"The repository file '{data_file}' is missing.");
            if (data != null && info.LastWriteTimeUtc == stamp && info.Length == length) return;
            try
            {
                data = (RepositoryData)XmlMapper.FromXml(typeof(RepositoryData), XDocument.Load(data_file).Root);
                Remember(info);
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                data = null;
                throw Fail($"The repository file '{data_file}' is damaged: {e.Message}", e);
            }
        }

        private void Remember(FileInfo info) => (stamp, length) = (info.LastWriteTimeUtc, info.Length);
    }

    #endregion
}
