using System.Collections.Generic;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// A class that stores a field value consisting of one or more values.
    /// </summary>
    internal class FieldValue
    {
        /// <summary>
        /// The name of the field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The valid type of the field.
        /// </summary>
        public TemplateFieldTypes Type { get; set; }

        /// <summary>
        /// The string values of the field.
        /// </summary>
        public IEnumerable<string> StringValues { get; set; }

        /// <summary>
        /// The valid values of the field.
        /// </summary>
        public IEnumerable<object> ValidatedValues { get; set; }
    }

    /// <summary>
    /// A class that stores a link value.
    /// </summary>
    internal class LinkValue
    {
        /// <summary>
        /// The link target.
        /// </summary>
        public string LinkTo;

        /// <summary>
        /// The link type.
        /// </summary>
        public string LinkType;
    }
}
