// Stand-in for the Laserfiche SDK and server: folder listings and searches. Search commands:
//   list := item { "&" item } | item { "|" item }
//   item := "(" list ")" | "words" | {LF:Name="pattern"[, Type=DFS]} | {LF:Lookin="path"[, Subfolders=Y|N]}
// In quotes "" is one quote. Name patterns use * and ? over the whole name. A text term matches
// documents whose pages' text holds its words in a row (each may use * and ?), ignoring case and
// punctuation; FullTextSearchResultLimit caps its documents (lowest ids first; 0 or less: no cap).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.RepositoryAccess
{
    #region Listing settings

    /// <summary>Columns: ints EntryId, PrimaryEntryType (EntryType), IndexNumber (the id), IsCheckedOut (0/1); strings
    /// FullPathName (the folder holding the entry), PrimaryEntryNameOrPath (the name), MimeType ("" for folders).</summary>
    public enum SystemColumn { EntryId, FullPathName, PrimaryEntryNameOrPath, PrimaryEntryType, IndexNumber, IsCheckedOut, MimeType }

    /// <summary>Which entries a listing holds.</summary>
    public enum EntryTypeFilter { AllEntries }

    /// <summary>Sort order.</summary>
    public enum SortDirection { Ascending, Descending }

    /// <summary>Names a column to sort by.</summary>
    public sealed class ColumnSpecifier
    {
        /// <summary>Specifies a system column.</summary>
        public ColumnSpecifier(SystemColumn column) { Column = column; }

        internal SystemColumn Column { get; }
    }

    /// <summary>Settings of a folder listing.</summary>
    public class EntryListingSettings
    {
        /// <summary>Which entries to list.</summary>
        public EntryTypeFilter EntryFilter { get; set; }

        /// <summary>Adds a column; every column can be read anyway, so this changes nothing.</summary>
        public void AddColumn(SystemColumn column) { }
    }

    /// <summary>Settings of a search result listing.</summary>
    public sealed class SearchListingSettings : EntryListingSettings
    {
        /// <summary>The column to sort by (default: the entry id).</summary>
        public ColumnSpecifier SortColumn { get; set; }

        /// <summary>The sort direction.</summary>
        public SortDirection SortDirection { get; set; }
    }

    #endregion

    #region Listings

    /// <summary>Rows of entries, numbered from 1.</summary>
    public abstract class EntryListing : IDisposable
    {
        private readonly List<object[]> rows;

        internal EntryListing(List<object[]> rows) { this.rows = rows; }

        /// <summary>The number of rows.</summary>
        public int RowsCount => rows.Count;

        /// <summary>A cell's value (see SystemColumn).</summary>
        public object GetDatum(int row, SystemColumn column)
        {
            return row > 0 && row <= rows.Count ? rows[row - 1][(int)column] : throw Fail($"Row {row} is not in the listing.");
        }

        /// <summary>A cell's value as a string.</summary>
        public string GetDatumAsString(int row, SystemColumn column) => Convert.ToString(GetDatum(row, column), CultureInfo.InvariantCulture);

        /// <summary>Does nothing.</summary>
        public void Dispose() { }

        internal static object[] MakeRow(RepositoryData d, EntryData e) => new object[] { e.Id, d.PathOf(d.Get(e.ParentId)), e.Name, (int)e.Type, e.Id, e.CheckedOutBy != "" ? 1 : 0, e.DocumentMimeType };
    }

    /// <summary>A folder's children.</summary>
    public sealed class FolderListing : EntryListing { internal FolderListing(List<object[]> rows) : base(rows) { } }

    /// <summary>A search's results.</summary>
    public sealed class SearchResultListing : EntryListing { internal SearchResultListing(List<object[]> rows) : base(rows) { } }

    #endregion

    #region Search

    /// <summary>Runs a search command over the repository.</summary>
    public sealed class Search : IDisposable
    {
        private readonly Session session;
        private HashSet<int> results;
        private bool disposed;

        /// <summary>A search in a session.</summary>
        public Search(Session session) { this.session = session ?? throw new ArgumentNullException(nameof(session)); }

        /// <summary>The search command.</summary>
        public string Command { get; set; }

        /// <summary>The most documents one text term matches (0 or less: no cap).</summary>
        public int FullTextSearchResultLimit { get; set; }

        /// <summary>Runs the search to the end, whatever wait says.</summary>
        public void BeginRun(bool wait)
        {
            if (disposed) throw new ObjectDisposedException(nameof(Search));
            var command = Command ?? "";
            var limit = FullTextSearchResultLimit;
            results = session.Store.Read(d => new SearchEvaluator(command, d, limit).Run());
        }

        /// <summary>The results, sorted by the settings' column and direction.</summary>
        public SearchResultListing GetResultListing(SearchListingSettings settings)
        {
            if (disposed) throw new ObjectDisposedException(nameof(Search));
            if (results == null) throw Fail("The search has not been run.");
            var column = (int)(settings?.SortColumn?.Column ?? SystemColumn.EntryId);
            var sign = settings?.SortDirection == SortDirection.Descending ? -1 : 1;
            var rows = session.Store.Read(d => d.Entries.Where(e => results.Contains(e.Id)).Select(e => EntryListing.MakeRow(d, e)).ToList());
            rows.Sort((a, b) =>
            {
                var order = a[column] is int x && b[column] is int y ? x.CompareTo(y) : string.Compare((string)a[column], (string)b[column], StringComparison.OrdinalIgnoreCase);
                return sign * (order != 0 ? order : ((int)a[0]).CompareTo((int)b[0]));
            });
            return new SearchResultListing(rows);
        }

        /// <summary>Ends the search.</summary>
        public void Dispose() { disposed = true; }
    }

    // A recursive-descent parser that evaluates the command to entry ids as it parses.
    internal sealed class SearchEvaluator
    {
        private static readonly Regex word_regex = new Regex(@"[\p{L}\p{N}]+");
        private readonly string text;
        private readonly RepositoryData data;
        private readonly int limit;
        private int pos;

        public SearchEvaluator(string text, RepositoryData data, int limit) => (this.text, this.data, this.limit) = (text, data, limit);

        public HashSet<int> Run()
        {
            var result = List();
            if (pos < text.Length) throw Error($"unexpected '{text[pos]}' at position {pos + 1}");
            return result;
        }

        private HashSet<int> List()
        {
            var result = Item();
            var op = '\0';
            while (true)
            {
                SkipSpace();
                if (pos >= text.Length || text[pos] == ')') return result;
                var next = text[pos];
                if (next != '&' && next != '|') throw Error($"expected '&' or '|' at position {pos + 1}");
                if (op != '\0' && op != next) throw Error("'&' and '|' are mixed in one group");
                op = next;
                pos++;
                var right = Item();
                if (op == '&') result.IntersectWith(right);
                else result.UnionWith(right);
            }
        }

        private HashSet<int> Item()
        {
            SkipSpace();
            if (pos >= text.Length) throw Error("unexpected end of the command");
            if (text[pos] == '(')
            {
                pos++;
                var result = List();
                Expect(')');
                return result;
            }
            if (text[pos] == '"') return TextTerm(Quoted());
            if (string.Compare(text, pos, "{LF:", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
            {
                pos += 4;
                return LfTerm();
            }
            throw Error($"unexpected '{text[pos]}' at position {pos + 1}");
        }

        private HashSet<int> LfTerm()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string kind = null;
            do
            {
                var key = Word();
                kind = kind ?? key;
                var allowed = RepositoryData.Same(kind, "Name") ? new[] { "Name", "Type" } : RepositoryData.Same(kind, "Lookin") ? new[] { "Lookin", "Subfolders" } : new string[0];
                if (!allowed.Any(k => RepositoryData.Same(k, key)) || values.ContainsKey(key)) throw Error($"unknown or repeated key '{key}' in {{LF:...}}");
                Expect('=');
                SkipSpace();
                values[key] = pos < text.Length && text[pos] == '"' ? Quoted() : Word();
                SkipSpace();
            }
            while (pos < text.Length && text[pos] == ',' && pos++ >= 0);
            Expect('}');
            return RepositoryData.Same(kind, "Name") ? NameTerm(values) : LookinTerm(values);
        }

        private HashSet<int> NameTerm(Dictionary<string, string> values)
        {
            var pattern = WildcardRegex(values["Name"], ".");
            var types = values.TryGetValue("Type", out var letters) ? letters.ToUpperInvariant() : "DFS";
            if (types == "" || types.Any(c => "DFS".IndexOf(c) < 0)) throw Error($"Type must be letters D, F and S, not '{letters}'");
            var codes = types.Select(c => c == 'D' ? EntryType.Document : c == 'F' ? EntryType.Folder : EntryType.Shortcut).ToList();
            if (codes.Contains(EntryType.Folder)) codes.Add(EntryType.Series);
            return new HashSet<int>(data.Entries.Where(e => e.Id != 1 && codes.Contains(e.Type) && pattern.IsMatch(e.Name)).Select(e => e.Id));
        }

        private HashSet<int> LookinTerm(Dictionary<string, string> values)
        {
            var folder = data.GetByPath(values["Lookin"]);
            if (!folder.IsContainer) throw Fail($"Entry '{values["Lookin"]}' is not a folder.");
            var subfolders = values.TryGetValue("Subfolders", out var flag) ? flag.ToUpperInvariant() : "Y";
            if (subfolders != "Y" && subfolders != "N") throw Error($"Subfolders must be Y or N, not '{flag}'");
            return new HashSet<int>(data.Entries.Where(e => e.Id != 1 && data.IsBelow(e, folder.Id, subfolders == "Y")).Select(e => e.Id));
        }

        private HashSet<int> TextTerm(string phrase)
        {
            var words = Regex.Matches(phrase, @"[\p{L}\p{N}*?]+").Cast<Match>().Select(m => WildcardRegex(m.Value, @"[\p{L}\p{N}]")).ToList();
            var hits = data.Entries.Where(e => e.Type == EntryType.Document && words.Count > 0).OrderBy(e => e.Id).Where(e =>
            {
                var document_words = word_regex.Matches(string.Join(" ", e.Pages.Select(p => p.Text))).Cast<Match>().Select(m => m.Value).ToList();
                return Enumerable.Range(0, Math.Max(0, document_words.Count - words.Count + 1)).Any(i => words.Select((w, j) => w.IsMatch(document_words[i + j])).All(b => b));
            });
            return new HashSet<int>((limit > 0 ? hits.Take(limit) : hits).Select(e => e.Id));
        }

        private static Regex WildcardRegex(string pattern, string any_char)
        {
            return new Regex("^" + Regex.Escape(pattern).Replace(@"\*", any_char + "*").Replace(@"\?", any_char) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private string Quoted()
        {
            var match = new Regex(@"\G\s*""((?:[^""]|"""")*)""").Match(text, pos);
            if (!match.Success) throw Error($"a quoted string at position {pos + 1} is not closed");
            pos += match.Length;
            return match.Groups[1].Value.Replace("\"\"", "\"");
        }

        private string Word()
        {
            var word = new Regex(@"\G\s*(\w*)").Match(text, pos);
            pos += word.Length;
            return word.Groups[1].Value;
        }

        private void Expect(char c)
        {
            SkipSpace();
            if (pos >= text.Length || text[pos] != c) throw Error(pos >= text.Length ? $"expected '{c}' at the end" : $"expected '{c}' at position {pos + 1}");
            pos++;
        }

        private void SkipSpace() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

        private LaserficheRepositoryException Error(string detail) => Fail($"Invalid search command: {detail}: {text}");
    }

    #endregion
}
