// Stand-in for the Laserfiche SDK and server: entries, their look-up and the document operations.
// Every change is saved to the repository file at once, except template values (DocumentInfo.Save).
using System;
using System.Collections.Generic;
using System.Linq;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.RepositoryAccess
{
    #region Enums

    /// <summary>The kind of an entry (listings give its number).</summary>
    public enum EntryType { Folder = 0, Document = 1, Shortcut = 2, Series = 3 }

    /// <summary>On a name clash: throw, or pick "Name (2)", "Name (3)", ...</summary>
    public enum EntryNameOption { Error, AutoRename }

    /// <summary>Kinds of document lock.</summary>
    public enum LockType { Checkout }

    #endregion

    #region Entry infos

    /// <summary>An entry; its properties read the repository's current state.</summary>
    public class EntryInfo : IDisposable
    {
        internal readonly Session session;
        internal int id;

        internal EntryInfo(Session session, int id) => (this.session, this.id) = (session, id);

        /// <summary>The entry id (the root folder is 1).</summary>
        public int Id => id;

        /// <summary>The name ("" for the root folder).</summary>
        public string Name => Read((d, e) => e.Name);

        /// <summary>The full path, e.g. "\Invoices\2024\Scan1" ("\" for the root folder).</summary>
        public string Path => Read((d, e) => d.PathOf(e));

        /// <summary>The entry type.</summary>
        public EntryType EntryType => Read((d, e) => e.Type);

        /// <summary>True when the entry is checked out.</summary>
        public bool IsLocked => Read((d, e) => e.CheckedOutBy != "");

        /// <summary>Does nothing.</summary>
        public void Dispose() { }

        internal T Read<T>(Func<RepositoryData, EntryData, T> reader)
        {
            if (id == 0) throw Fail("The document has not been created yet.");
            return session.Store.Read(d => reader(d, d.Get(id)));
        }

        internal static EntryInfo Wrap(Session session, EntryData entry)
        {
            if (entry == null) return null;
            if (entry.Type == EntryType.Document) return new DocumentInfo(session, entry.Id);
            return entry.IsContainer ? new FolderInfo(session, entry.Id) : new EntryInfo(session, entry.Id);
        }
    }

    /// <summary>A folder or record series.</summary>
    public sealed class FolderInfo : EntryInfo
    {
        internal FolderInfo(Session session, int id) : base(session, id) { }

        /// <summary>The folder's volume.</summary>
        public string VolumeName => Read((d, e) => e.Volume);

        /// <summary>The children: folders, then the rest, each by name; max_rows above 0 caps them.</summary>
        public FolderListing OpenFolderListing(EntryListingSettings settings, int max_rows)
        {
            return new FolderListing(Read((d, folder) => d.Entries.Where(e => e.ParentId == folder.Id && e.Id != folder.Id)
                .OrderBy(e => e.IsContainer ? 0 : 1).ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                .Take(max_rows > 0 ? max_rows : int.MaxValue).Select(e => EntryListing.MakeRow(d, e)).ToList()));
        }
    }

    /// <summary>A document: pages, an electronic file, template values, tags and links.</summary>
    public sealed class DocumentInfo : EntryInfo
    {
        private Tuple<string, List<FieldValueData>> pending_template;

        /// <summary>A document to be made with Create.</summary>
        public DocumentInfo(Session session) : base(session, 0) { }

        internal DocumentInfo(Session session, int id) : base(session, id) { }

        /// <summary>Whether Save adds versions.</summary>
        public bool IsUnderVersionControl => Read((d, e) => e.VersionControlled);

        /// <summary>True when someone has the document checked out.</summary>
        public bool IsCheckedOut => Read((d, e) => e.CheckedOutBy != "");

        /// <summary>Who has the document checked out, or null.</summary>
        public AccountIdentity CheckedOutBy => Read((d, e) => e.CheckedOutBy == "" ? null : new AccountIdentity(e.CheckedOutBy));

        /// <summary>True when the document has an electronic file.</summary>
        public bool IsElectronicDocument => Read((d, e) => e.EdocFile != "");

        /// <summary>The electronic file's MIME type; "image/tiff" with pages only; "" when empty.</summary>
        public string MimeType => Read((d, e) => e.DocumentMimeType);

        /// <summary>The number of pages.</summary>
        public int PageCount => Read((d, e) => e.Pages.Count);

        /// <summary>The name plus the electronic file's extension, or plus ".tif" without one.</summary>
        public string GetLocalName() => Read((d, e) => e.EdocFile == "" ? e.Name + ".tif" : e.Extension == "" ? e.Name : e.Name + "." + e.Extension);

        /// <summary>The pages, numbered from 1.</summary>
        public IEnumerable<PageInfo> GetPageInfos() => Read((d, e) => e.Pages.Select((p, i) => new PageInfo(i + 1, p.HasText)).ToList());

        /// <summary>Creates the document in parent on a writable volume ("" or null: the parent's).</summary>
        public void Create(FolderInfo parent, string name, string volume_name, EntryNameOption option)
        {
            if (id != 0) throw Fail("The document has already been created.");
            id = session.Store.Write(d =>
            {
                var folder = d.GetContainer(parent.Id);
                var wanted = string.IsNullOrEmpty(volume_name) ? folder.Volume : volume_name;
                var volume = d.Volumes.FirstOrDefault(v => RepositoryData.Same(v.Name, wanted)) ?? throw Fail($"Volume '{wanted}' not found.");
                if (!volume.Writable) throw Fail($"Volume '{volume.Name}' is read-only.");
                return d.AddEntry(folder, name, option, EntryType.Document, volume.Name).Id;
            });
        }

        /// <summary>Checks template values and keeps them until Save; a null value clears a field.</summary>
        public void SetTemplate(string template_name, FieldValueCollection values)
        {
            pending_template = Read((d, e) =>
            {
                var fields = new List<FieldValueData>();
                if (string.IsNullOrEmpty(template_name)) return Tuple.Create("", fields);
                var template = d.GetTemplate(template_name);
                foreach (var pair in values?.Items ?? new List<KeyValuePair<string, object>>())
                {
                    var field = template.Fields.FirstOrDefault(f => RepositoryData.Same(f.Name, pair.Key))
                        ?? throw Fail($"Field '{pair.Key}' is not in template '{template.Name}'.");
                    fields.Add(new FieldValueData { Name = field.Name, Values = FieldCodec.Encode(field, pair.Value) });
                }
                return Tuple.Create(template.Name, fields);
            });
        }

        /// <summary>Saves pending template values; under version control, adds a version.</summary>
        public void Save()
        {
            var pending = pending_template;
            Edit((d, e) =>
            {
                if (pending != null && !RepositoryData.Same(e.Template, pending.Item1))
                {
                    e.Fields.Clear();
                    e.Template = pending.Item1;
                }
                foreach (var field in pending?.Item2 ?? new List<FieldValueData>())
                {
                    e.Fields.RemoveAll(f => RepositoryData.Same(f.Name, field.Name));
                    if (field.Values.Count > 0) e.Fields.Add(field);
                }
                return e.VersionControlled ? ++e.Version : 0;
            });
            pending_template = null;
        }

        /// <summary>Assigns a tag.</summary>
        public void AssignTag(TagInfo tag, string comment)
        {
            Edit((d, e) =>
            {
                var tag_data = d.Tags.FirstOrDefault(t => RepositoryData.Same(t.Name, tag.Name)) ?? throw Fail($"Tag '{tag.Name}' not found.");
                e.Tags.RemoveAll(t => t.Name == tag_data.Name);
                e.Tags.Add(new TagAssignmentData { Name = tag_data.Name, Comment = comment ?? "" });
                return 0;
            });
        }

        /// <summary>Links this document (the source) to target.</summary>
        public void CreateLinkTo(DocumentInfo target, int link_type_id, string comment)
        {
            Edit((d, e) =>
            {
                if (!d.LinkTypes.Any(t => t.Id == link_type_id)) throw Fail($"Link type {link_type_id} not found.");
                var target_id = d.Get(target.Id).Id;
                e.Links.RemoveAll(l => l.Type == link_type_id && l.Target == target_id);
                e.Links.Add(new LinkData { Type = link_type_id, Target = target_id, Comment = comment ?? "" });
                return 0;
            });
        }

        /// <summary>Puts the document under version control (version 1).</summary>
        public void PutUnderVersionControl()
        {
            Edit((d, e) =>
            {
                if (!e.VersionControlled) e.Version = 1;
                return e.VersionControlled = true;
            });
        }

        /// <summary>Checks the document out to the session's user; throws if someone else has it.</summary>
        public void Lock(LockType lock_type) => Edit((d, e) => e.CheckedOutBy = session.UserIdentity.Value);

        /// <summary>Releases this user's checkout.</summary>
        public void Unlock() => Edit((d, e) => e.CheckedOutBy = "");

        /// <summary>Deletes a range of pages.</summary>
        public void DeletePages(PageRange range)
        {
            var removed = Edit((d, e) =>
            {
                if (range.End < range.Start) return new List<PageData>();
                if (range.End > e.Pages.Count) throw Fail($"Pages {range.Start}-{range.End} are not all in '{d.PathOf(e)}', which has {e.Pages.Count} pages.");
                var pages = e.Pages.GetRange(range.Start - 1, range.End - range.Start + 1);
                e.Pages.RemoveRange(range.Start - 1, pages.Count);
                return pages;
            });
            session.Store.DeleteFiles(removed.Select(p => p.File));
        }

        /// <summary>Deletes the electronic file.</summary>
        public void DeleteEdoc()
        {
            var removed = Edit((d, e) =>
            {
                var file = e.EdocFile;
                e.EdocFile = e.MimeType = e.Extension = "";
                return file;
            });
            session.Store.DeleteFiles(new[] { removed });
        }

        // Changes the document and saves; refused while someone else has it checked out.
        internal T Edit<T>(Func<RepositoryData, EntryData, T> editor)
        {
            if (id == 0) throw Fail("The document has not been created yet.");
            return session.Store.Write(d =>
            {
                var entry = d.Get(id);
                if (entry.CheckedOutBy != "" && !RepositoryData.Same(entry.CheckedOutBy, session.UserIdentity.Value))
                {
                    throw Fail($"Document '{d.PathOf(entry)}' is checked out by '{entry.CheckedOutBy}'.");
                }
                return editor(d, entry);
            });
        }
    }

    #endregion

    #region Look-up

    /// <summary>Finds entries (FolderInfo, DocumentInfo or EntryInfo).</summary>
    public static class Entry
    {
        /// <summary>The entry with an id.</summary>
        public static EntryInfo GetEntryInfo(int entry_id, Session session) => Find(session, d => d.Get(entry_id));

        /// <summary>The entry at a path such as "\Invoices\2024".</summary>
        public static EntryInfo GetEntryInfo(string entry_path, Session session) => Find(session, d => d.GetByPath(entry_path));

        /// <summary>The entry named name in parent; throws when absent.</summary>
        public static EntryInfo GetEntryInfo(FolderInfo parent, string name, Session session)
        {
            return TryGetEntryInfo(parent, name, session) ?? throw Fail($"Entry '{name}' not found in '{parent.Path}'.");
        }

        /// <summary>The entry named name in parent, or null.</summary>
        public static EntryInfo TryGetEntryInfo(FolderInfo parent, string name, Session session) => Find(session, d => d.Child(d.GetContainer(parent.Id).Id, name));

        private static EntryInfo Find(Session session, Func<RepositoryData, EntryData> finder) => EntryInfo.Wrap(session, session.Store.Read(finder));
    }

    /// <summary>Finds and creates folders.</summary>
    public static class Folder
    {
        /// <summary>The folder with an id.</summary>
        public static FolderInfo GetFolderInfo(int folder_id, Session session) => AsFolder(Entry.GetEntryInfo(folder_id, session));

        /// <summary>The folder at a path.</summary>
        public static FolderInfo GetFolderInfo(string folder_path, Session session) => AsFolder(Entry.GetEntryInfo(folder_path, session));

        /// <summary>The folder named name in parent.</summary>
        public static FolderInfo GetFolderInfo(FolderInfo parent, string name, Session session) => AsFolder(Entry.GetEntryInfo(parent, name, session));

        /// <summary>The root folder (id 1, path "\").</summary>
        public static FolderInfo GetRootFolder(Session session) => GetFolderInfo(1, session);

        /// <summary>Creates a folder in parent, on the parent's volume, and returns its id.</summary>
        public static int Create(FolderInfo parent, string name, EntryNameOption option, Session session)
        {
            return session.Store.Write(d =>
            {
                var folder = d.GetContainer(parent.Id);
                return d.AddEntry(folder, name, option, EntryType.Folder, folder.Volume).Id;
            });
        }

        private static FolderInfo AsFolder(EntryInfo entry) => entry as FolderInfo ?? throw Fail($"Entry '{entry.Path}' is not a folder.");
    }

    /// <summary>Finds documents.</summary>
    public static class Document
    {
        /// <summary>The document with an id.</summary>
        public static DocumentInfo GetDocumentInfo(int document_id, Session session) => AsDocument(Entry.GetEntryInfo(document_id, session));

        /// <summary>The document at a path.</summary>
        public static DocumentInfo GetDocumentInfo(string document_path, Session session) => AsDocument(Entry.GetEntryInfo(document_path, session));

        private static DocumentInfo AsDocument(EntryInfo entry) => entry as DocumentInfo ?? throw Fail($"Entry '{entry.Path}' is not a document.");
    }

    #endregion

    #region Values and pages

    /// <summary>Template field values for DocumentInfo.SetTemplate.</summary>
    public sealed class FieldValueCollection
    {
        internal readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();

        /// <summary>Sets a field's value (null clears the field).</summary>
        public void Add(string field_name, object value)
        {
            Items.RemoveAll(p => RepositoryData.Same(p.Key, field_name));
            Items.Add(new KeyValuePair<string, object>(field_name, value));
        }

        /// <summary>Appends values to a multi-value field.</summary>
        public void AppendValues(string field_name, object[] values)
        {
            var old = Items.FirstOrDefault(p => RepositoryData.Same(p.Key, field_name)).Value;
            Add(field_name, (old == null ? new object[0] : old as object[] ?? new[] { old }).Concat(values ?? new object[0]).ToArray());
        }
    }

    /// <summary>Pages start to end (1-based, inclusive); end below start is empty.</summary>
    public sealed class PageRange
    {
        /// <summary>Creates the range.</summary>
        public PageRange(int start, int end)
        {
            if (start < 1) throw Fail($"Page range {start}-{end} is not valid: pages are numbered from 1.");
            (Start, End) = (start, end);
        }

        internal int Start { get; }

        internal int End { get; }
    }

    /// <summary>A set of page numbers.</summary>
    public sealed class PageSet
    {
        internal readonly SortedSet<int> Pages = new SortedSet<int>();

        /// <summary>An empty set.</summary>
        public PageSet() { }

        /// <summary>The pages of a range.</summary>
        public PageSet(PageRange range) { for (var page = range.Start; page <= range.End; page++) Pages.Add(page); }

        /// <summary>Adds a page (1-based).</summary>
        public void AddPage(int page_number) => Pages.Add(page_number > 0 ? page_number : throw Fail($"Page {page_number} is not valid."));

        /// <summary>The number of pages in the set.</summary>
        public int GetTotalPageCount() => Pages.Count;

        internal List<PageData> Select(RepositoryData data, EntryData entry)
        {
            if (entry.Pages.Count == 0) throw Fail($"Document '{data.PathOf(entry)}' has no pages.");
            if (Pages.Count == 0) throw Fail("No pages were chosen.");
            var missing = Pages.FirstOrDefault(p => p > entry.Pages.Count);
            if (missing != 0) throw Fail($"Page {missing} is not in '{data.PathOf(entry)}', which has {entry.Pages.Count} pages.");
            return Pages.Select(p => entry.Pages[p - 1]).ToList();
        }
    }

    /// <summary>One page of a document.</summary>
    public sealed class PageInfo
    {
        internal PageInfo(int page_number, bool has_text) => (PageNumber, HasText) = (page_number, has_text);

        /// <summary>The page number (1-based).</summary>
        public int PageNumber { get; }

        /// <summary>True when the page has text (e.g. from OCR).</summary>
        public bool HasText { get; }
    }

    #endregion
}
