// Stand-in for the Laserfiche SDK and server: what a repository defines (templates and fields,
// tags, volumes, link types), the readers that list them, and the checking of field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.RepositoryAccess
{
    #region Enums and readers

    /// <summary>Template field types.</summary>
    public enum FieldType { Alpha, Date, Datetime, List, Long, Number, Short, String, Time }

    /// <summary>Which volumes Volume.EnumAll gives.</summary>
    public enum VolumeReaderOptions { All, Writable }

    /// <summary>An enumerable, disposable list of infos.</summary>
    public abstract class InfoReader<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal InfoReader(IEnumerable<T> items) { this.items = items.ToList(); }

        /// <summary>Enumerates the infos.</summary>
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Does nothing.</summary>
        public void Dispose() { }
    }

    /// <summary>Templates.</summary>
    public sealed class TemplateInfoReader : InfoReader<TemplateInfo> { internal TemplateInfoReader(IEnumerable<TemplateInfo> items) : base(items) { } }

    /// <summary>Tags.</summary>
    public sealed class TagInfoReader : InfoReader<TagInfo> { internal TagInfoReader(IEnumerable<TagInfo> items) : base(items) { } }

    /// <summary>Volumes.</summary>
    public sealed class VolumeInfoReader : InfoReader<VolumeInfo> { internal VolumeInfoReader(IEnumerable<VolumeInfo> items) : base(items) { } }

    /// <summary>Link types.</summary>
    public sealed class EntryLinkTypeInfoReader : InfoReader<EntryLinkTypeInfo> { internal EntryLinkTypeInfoReader(IEnumerable<EntryLinkTypeInfo> items) : base(items) { } }

    #endregion

    #region Templates

    /// <summary>A template field's definition.</summary>
    public sealed class FieldInfo
    {
        private readonly FieldData data;

        internal FieldInfo(FieldData data) { this.data = data; }

        /// <summary>The field name.</summary>
        public string Name => data.Name;

        /// <summary>The field type.</summary>
        public FieldType FieldType => data.Type;

        /// <summary>The longest value allowed (0: no limit).</summary>
        public int Length => data.Length;

        /// <summary>Whether a value is required.</summary>
        public bool IsRequired => data.Required;

        /// <summary>A regular expression values must match ("" for none).</summary>
        public string Constraint => data.Constraint;

        /// <summary>The message for a value that breaks the constraint.</summary>
        public string ConstraintError => data.ConstraintError;

        /// <summary>The default value, or null.</summary>
        public object DefaultValue => data.DefaultValue == "" ? null : data.DefaultValue;

        /// <summary>Whether the field holds several values.</summary>
        public bool IsMultiValue => data.MultiValue;

        /// <summary>The items of a List field.</summary>
        public IEnumerable<string> GetItemList() => data.Items.ToList();
    }

    /// <summary>A template and its fields.</summary>
    public sealed class TemplateInfo
    {
        private readonly List<FieldInfo> fields;

        internal TemplateInfo(TemplateData data)
        {
            Name = data.Name;
            fields = data.Fields.Select(f => new FieldInfo(f)).ToList();
        }

        /// <summary>The template name.</summary>
        public string Name { get; }

        /// <summary>The fields, in order.</summary>
        public IEnumerable<FieldInfo> Fields => fields;

        /// <summary>The named field; throws when the template has none.</summary>
        public FieldInfo this[string field_name] => fields.FirstOrDefault(f => RepositoryData.Same(f.Name, field_name))
            ?? throw Fail($"Field '{field_name}' is not in template '{Name}'.");
    }

    /// <summary>Reads templates.</summary>
    public static class Template
    {
        /// <summary>The named template; throws when absent.</summary>
        public static TemplateInfo GetInfo(string template_name, Session session) => session.Store.Read(d => new TemplateInfo(d.GetTemplate(template_name)));

        /// <summary>All templates.</summary>
        public static TemplateInfoReader EnumAll(Session session) => new TemplateInfoReader(session.Store.Read(d => d.Templates.Select(t => new TemplateInfo(t)).ToList()));
    }

    // Checks field values and turns them into the strings kept in the file.
    internal static class FieldCodec
    {
        public static List<string> Encode(FieldData field, object value)
        {
            var values = (value as object[] ?? new[] { value }).Select(v => Encode(field, Convert.ToString(v, CultureInfo.InvariantCulture), v)).Where(v => v != "").ToList();
            return values.Count < 2 || field.MultiValue ? values : throw Fail($"Field '{field.Name}' holds one value only.");
        }

        private static string Encode(FieldData field, string text, object value)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var invariant = CultureInfo.InvariantCulture;
            try
            {
                switch (field.Type)
                {
                    case FieldType.Date: return ToDate(value).ToString("yyyy-MM-dd", invariant);
                    case FieldType.Datetime: return ToDate(value).ToString("yyyy-MM-ddTHH:mm:ss", invariant);
                    case FieldType.Time: return ToDate(value).ToString("HH:mm:ss", invariant);
                    case FieldType.Long: return Convert.ToInt64(value, invariant).ToString(invariant);
                    case FieldType.Short: return Convert.ToUInt16(value, invariant).ToString(invariant);
                    case FieldType.Number: return Convert.ToDecimal(value, invariant).ToString(invariant);
                    case FieldType.List:
                        return field.Items.FirstOrDefault(i => RepositoryData.Same(i, text)) ?? throw Fail($"'{text}' is not an item of list field '{field.Name}'.");
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw Fail($"'{text}' is not a valid value for {field.Type} field '{field.Name}'.", e);
            }
            if (field.Length > 0 && text.Length > field.Length) throw Fail($"The value of field '{field.Name}' is longer than {field.Length} characters.");
            if (field.Constraint != "" && !Regex.IsMatch(text, field.Constraint))
            {
                throw Fail(field.ConstraintError != "" ? field.ConstraintError : $"The value of field '{field.Name}' does not meet its constraint.");
            }
            return text;
        }

        private static DateTime ToDate(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return value is DateTime date || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.Parse(text);
        }
    }

    #endregion

    #region Tags, volumes, link types

    /// <summary>A tag definition.</summary>
    public sealed class TagInfo
    {
        private readonly TagData data;

        internal TagInfo(TagData data) { this.data = data; }

        /// <summary>The tag name.</summary>
        public string Name => data.Name;

        /// <summary>The description.</summary>
        public string Description => data.Description;

        /// <summary>Whether it is a security tag.</summary>
        public bool IsSecure => data.Secure;
    }

    /// <summary>Reads tags.</summary>
    public static class Tag
    {
        /// <summary>All tags.</summary>
        public static TagInfoReader EnumAll(Session session) => new TagInfoReader(session.Store.Read(d => d.Tags.Select(t => new TagInfo(t)).ToList()));

        /// <summary>The named tag; throws when absent.</summary>
        public static TagInfo GetInfo(string tag_name, Session session) => EnumAll(session).FirstOrDefault(t => RepositoryData.Same(t.Name, tag_name)) ?? throw Fail($"Tag '{tag_name}' not found.");
    }

    /// <summary>A volume, where documents are stored.</summary>
    public sealed class VolumeInfo
    {
        internal VolumeInfo(string name) { Name = name; }

        /// <summary>The volume name.</summary>
        public string Name { get; }
    }

    /// <summary>Reads volumes.</summary>
    public static class Volume
    {
        /// <summary>All volumes, or the writable ones.</summary>
        public static VolumeInfoReader EnumAll(VolumeReaderOptions options, Session session) => new VolumeInfoReader(session.Store.Read(d => d.Volumes.Where(v => v.Writable || options == VolumeReaderOptions.All).Select(v => new VolumeInfo(v.Name)).ToList()));

        /// <summary>The named volume; throws when absent.</summary>
        public static VolumeInfo GetInfo(string volume_name, Session session) => EnumAll(VolumeReaderOptions.All, session).FirstOrDefault(v => RepositoryData.Same(v.Name, volume_name)) ?? throw Fail($"Volume '{volume_name}' not found.");
    }

    /// <summary>A link type: its id and the labels of its two ends.</summary>
    public sealed class EntryLinkTypeInfo
    {
        private readonly LinkTypeData data;

        internal EntryLinkTypeInfo(LinkTypeData data) { this.data = data; }

        /// <summary>The link type id.</summary>
        public int Id => data.Id;

        /// <summary>The source end's label.</summary>
        public string SourceLabel => data.SourceLabel;
    }

    /// <summary>Reads link types.</summary>
    public static class EntryLinkType
    {
        /// <summary>All link types.</summary>
        public static EntryLinkTypeInfoReader EnumAll(Session session) => new EntryLinkTypeInfoReader(session.Store.Read(d => d.LinkTypes.Select(t => new EntryLinkTypeInfo(t)).ToList()));
    }

    #endregion
}
