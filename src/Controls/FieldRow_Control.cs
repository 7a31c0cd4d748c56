using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Laserfiche.Library;

namespace PriraTor.Connectors.Laserfiche.Controls
{
    /// <summary>
    /// One value of a template field on the index card: the field's label (with "*" when the field
    /// is required), a text box, or a combo of the valid values for a list field, and for a
    /// multi-valued field a button to add another value (first row) or to remove this value
    /// (extra rows). Every row of a field is named "field_" + the field name.
    /// Control names: value_textbox or value_combo, add_value_button, remove_button.
    /// </summary>
    internal class FieldRow_Control : UserControl
    {
        #region PRIVATE FIELDS

        private readonly Control _input;
        #endregion

        #region EVENTS

        /// <summary>
        /// Raised when the value is edited or chosen.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Raised when the remove button of an extra value row is pressed.
        /// </summary>
        public event RemoveRequestedEventHandler RemoveRequested;

        /// <summary>
        /// Raised when the add button of a multi-valued field's first row is pressed.
        /// </summary>
        public event EventHandler AddValueRequested;
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Creates a value row for a template field.
        /// </summary>
        /// <param name="field">The template field.</param>
        /// <param name="is_extra_value">True for an added value of a multi-valued field, which can be removed and has no label text.</param>
        public FieldRow_Control(TemplateFieldInfo field, bool is_extra_value = false)
        {
            Field = field;
            Name = "field_" + field.Name;
            Size = new Size(430, 27);
            Margin = new Padding(0);

            var label = new Label { Text = is_extra_value ? "" : field.Name + (field.Required ? " *" : ""), Location = new Point(3, 6), Size = new Size(140, 17), AutoEllipsis = true };

            if (field.Type == TemplateFieldTypes.List)
            {
                var combo = new ComboBox { Name = "value_combo", DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.Add("");
                combo.Items.AddRange((field.ValidValues ?? Enumerable.Empty<string>()).Cast<object>().ToArray());
                combo.SelectedIndex = 0;
                combo.SelectedIndexChanged += (sender, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
                _input = combo;
            }
            else
            {
                var textbox = new TextBox { Name = "value_textbox" };
                if (field.Type == TemplateFieldTypes.String && field.Size > 0)
                {
                    textbox.MaxLength = field.Size;
                }
                textbox.TextChanged += (sender, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
                _input = textbox;
            }
            _input.Location = new Point(146, 3);
            _input.Size = new Size(250, 21);

            var add_value_button = new Button { Name = "add_value_button", Text = "+", Location = new Point(400, 2), Size = new Size(24, 23), Visible = field.MultiValued && !is_extra_value };
            add_value_button.Click += (sender, e) => AddValueRequested?.Invoke(this, EventArgs.Empty);

            var remove_button = new Button { Name = "remove_button", Text = "-", Location = new Point(400, 2), Size = new Size(24, 23), Visible = is_extra_value };
            remove_button.Click += (sender, e) => RemoveRequested?.Invoke(this, EventArgs.Empty);

            Controls.AddRange(new Control[] { label, _input, add_value_button, remove_button });

            if (!is_extra_value)
            {
                Value = field.DefaultValue;
            }
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The template field this row is a value of.
        /// </summary>
        public TemplateFieldInfo Field { get; }


        /// <summary>
        /// The value entered or chosen, trimmed; empty when there is none. Setting a value that a
        /// list field does not offer selects the blank item.
        /// </summary>
        public string Value
        {
            get { return (_input is ComboBox combo ? combo.SelectedItem as string : _input.Text)?.Trim() ?? ""; }
            set
            {
                if (_input is ComboBox combo)
                {
                    combo.SelectedIndex = Math.Max(0, combo.Items.IndexOf(value ?? ""));
                }
                else
                {
                    _input.Text = value ?? "";
                }
            }
        }
        #endregion
    }
}
