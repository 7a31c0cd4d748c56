// Stand-in for the connector host's SDK: the host's upload field set (built-in and custom fields).
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// An upload field as a connector defined it, with its value.
    /// </summary>
    public class UploadField : IField
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string SelectedType { get; set; }

        public List<string> FieldTypes { get; set; }
    }

    /// <summary>
    /// The built-in and custom upload fields of one upload.
    /// </summary>
    public class UploadFieldSet : IFieldSetDefinition, IFieldSet, ICustomFields
    {
        private readonly List<UploadField> _builtin = new List<UploadField>();
        private readonly List<UploadField> _custom = new List<UploadField>();

        #region IFieldSetDefinition Members

        public List<string> AvailableFieldTypes { get; set; } = new List<string>();

        public bool AllowArbitraryFieldNameEntry { get; set; }

        void IFieldSetDefinition.AddField(string name, string default_value, bool is_document_name, IEnumerable<string> field_types, string selected_type, int min_length, int max_length, ValueRequiredTypes value_required)
        {
            _builtin.Add(NewField(name, default_value, field_types, selected_type));
        }

        #endregion

        #region ICustomFields Members

        public bool Contains(string name)
        {
            return _custom.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        void ICustomFields.AddField(string name, string default_value, bool is_document_name, IEnumerable<string> field_types, string selected_type, int min_length, int max_length, ValueRequiredTypes value_required)
        {
            _custom.Add(NewField(name, default_value, field_types, selected_type));
        }

        #endregion

        #region IFieldSet Members

        public IReadOnlyDictionary<string, IField> Fields
        {
            get { return _builtin.Concat(_custom).GroupBy(f => f.Name).ToDictionary(g => g.Key, g => (IField)g.First()); }
        }

        public IEnumerable<IField> BuiltinFields
        {
            get { return _builtin; }
        }

        public IEnumerable<IField> CustomFields
        {
            get { return _custom; }
        }

        #endregion

        #region Host Methods

        /// <summary>
        /// Sets a built-in field's value; throws for a field the connector did not define.
        /// </summary>
        public void SetBuiltinValue(string name, string value)
        {
            var field = _builtin.FirstOrDefault(f => f.Name == name) ?? throw new KeyNotFoundException($"Upload field '{name}' is not defined");
            field.Value = value;
        }

        /// <summary>
        /// Sets a custom field's value and type (a blank type keeps the defined one); an unknown
        /// name is added where the connector allows arbitrary field names.
        /// </summary>
        public void SetCustomValue(string name, string type, string value)
        {
            var field = _custom.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                if (!AllowArbitraryFieldNameEntry)
                    throw new KeyNotFoundException($"Custom field '{name}' is not defined");
                field = NewField(name, "", AvailableFieldTypes, type);
                _custom.Add(field);
            }
            if (!string.IsNullOrEmpty(type))
            {
                if (!field.FieldTypes.Contains(type))
                    throw new ArgumentException($"Field type '{type}' is not one of: {string.Join(", ", field.FieldTypes)}");
                field.SelectedType = type;
            }
            field.Value = value;
        }

        private static UploadField NewField(string name, string default_value, IEnumerable<string> field_types, string selected_type)
        {
            return new UploadField { Name = name, Value = default_value, FieldTypes = field_types.ToList(), SelectedType = selected_type };
        }

        #endregion
    }
}
