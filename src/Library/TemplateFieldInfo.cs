using System.Collections.Generic;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// A class that stores information about a template field.
    /// </summary>
    internal class TemplateFieldInfo
    {
        /// <summary>
        /// The name of the field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The default value for the field.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// The regex pattern applied to the field.
        /// </summary>
        public string Regex { get; set; }

        /// <summary>
        /// The message to display if the field fails validation using the regex pattern.
        /// </summary>
        public string RegexError { get; set; }

        /// <summary>
        /// The field data type.
        /// </summary>
        public TemplateFieldTypes Type { get; set; }

        /// <summary>
        /// The maximum size of a string field.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Whether or not the field is required.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Whether or not the field supports multi-values.
        /// </summary>
        public bool MultiValued { get; set; }

        /// <summary>
        /// A collection of valid values for the field.
        /// </summary>
        public IEnumerable<string> ValidValues { get; set; }
    }
}
