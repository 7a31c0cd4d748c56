// Stand-in for the connector host's SDK: the host's side of settings, built from a connector's definitions.
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// A setting as a connector defined it, with its value.
    /// </summary>
    public class Setting : ISetting
    {
        private string _value;

        public string Id { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// The values a list setting offers.
        /// </summary>
        public List<string> ListValues { get; set; } = new List<string>();

        /// <summary>
        /// The value of a checked check box (null for other settings).
        /// </summary>
        public string CheckedValue { get; set; }

        public string Value
        {
            get { return _value ?? DefaultValue; }
            set { _value = value; }
        }

        public bool Checked
        {
            get { return CheckedValue != null && string.Equals(Value, CheckedValue, StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>
    /// The settings of a connection or an action.
    /// </summary>
    public class Settings : ISettings
    {
        #region Fields

        private readonly List<Setting> _settings = new List<Setting>();

        #endregion

        #region ISettings Members

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public ISetting this[string id]
        {
            get { return Find(id) ?? throw new KeyNotFoundException($"Setting '{id}' is not defined"); }
        }

        public void AddTextSetting(string id, string label, string description)
        {
            Add(id, label, description, "");
        }

        public void AddTextSetting(string id, string label, string description, TextBoxValidations validation, string default_value)
        {
            Add(id, label, description, default_value);
        }

        public void AddTextSetting(string id, string label, string description, ConnectorTextBoxValidations validation, string default_value)
        {
            Add(id, label, description, default_value);
        }

        public void AddPasswordSetting(string id, string label, string description)
        {
            Add(id, label, description, "");
        }

        public void AddListSetting(string id, string label, string description, string default_value, IEnumerable<string> values)
        {
            Add(id, label, description, default_value).ListValues.AddRange(values);
        }

        public void AddListSetting(string id, string label, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> values, IEnumerable<string> display_values = null, string category = null)
        {
            AddListSetting(id, label, description, default_value, values);
        }

        public void AddCheckBoxSetting(string id, string label, string description, string checked_value, string unchecked_value, bool default_checked = false)
        {
            Add(id, label, description, default_checked ? checked_value : unchecked_value).CheckedValue = checked_value;
        }

        public void AddBrowseSetting(string id, string label, string description, ConnectorBrowseButtons buttons = ConnectorBrowseButtons.None, ConnectorEditModes edit_mode = ConnectorEditModes.Editable)
        {
            Add(id, label, description, "");
        }

        #endregion

        #region Host Methods

        /// <summary>
        /// Every defined setting, in the order of definition.
        /// </summary>
        public IEnumerable<Setting> All
        {
            get { return _settings; }
        }

        /// <summary>
        /// The setting with the given id (case-insensitive), or null.
        /// </summary>
        public Setting Find(string id)
        {
            return _settings.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Presses a setting's browse button: raises SettingBrowsing and keeps the new value unless cancelled.
        /// </summary>
        public SettingBrowsingEventArgs Browse(IContext context, ISettings connection_settings, string id)
        {
            var args = new SettingBrowsingEventArgs
            {
                Context = context,
                ConnectionSettings = connection_settings,
                ActionSettings = this,
                CurrentSetting = this[id]
            };
            SettingBrowsing?.Invoke(this, args);
            if (!args.Cancel && args.NewValue != null)
                args.CurrentSetting.Value = args.NewValue;
            return args;
        }

        private Setting Add(string id, string label, string description, string default_value)
        {
            var setting = new Setting { Id = id, Label = label, Description = description, DefaultValue = default_value };
            _settings.Add(setting);
            return setting;
        }

        #endregion
    }
}
