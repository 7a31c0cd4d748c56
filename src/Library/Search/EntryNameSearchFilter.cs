using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Common;

namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// A search filter for performing a search against the names of items in a repository.
    /// </summary>
    internal class EntryNameSearchFilter : ILFSearchFilter
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        public EntryNameSearchFilter()
        {
            EntryTypes = new List<EntryNameSearchTypes>();
        }

        /// <summary>
        /// Initializes a new instance of the EntryNameSearchFilter class
        /// </summary>
        /// <param name="name_query">
        /// <para>Name Syntax is as follows:</para>
        /// <para>!: This means NOT Wild card: MO?E ? stands for any character</para> 
        /// <para>*: Trailing wild card only: ABC* However, a name cannot start with *</para>
        /// <para>| : Or: This means either Chucky or Tiffany.</para>
        /// <para>-: Range: AAA*-CZZ* Can also be used for a negative range: !AAA-AZZ*</para>
        /// <para>We do not support leading wild cards: *AAA</para>
        /// <para>We do not support NOT *A. Instead, use NOT A-B.</para>
        /// </param>
        /// <param name="entry_types">The entry types.</param>
        public EntryNameSearchFilter(string name_query, IEnumerable<EntryNameSearchTypes> entry_types = null) : this()
        {
            NameQuery = name_query;
            if (entry_types != null && entry_types.Count() > 0)
            {
                EntryTypes.AddRange(entry_types);
            }
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The search query.
        /// </summary>
        public string NameQuery { get; set; }

        /// <summary>
        /// A list of entry types to search.
        /// If empty or null all entry types will be searched.
        /// </summary>
        public List<EntryNameSearchTypes> EntryTypes { get; }
        #endregion

        #region INTERNAL STATIC METHODS

        /// <summary>
        /// Escapes quotes in a string.
        /// </summary>
        /// <param name="unescaped_text">The string to escape quotes in.</param>
        /// <returns>The escaped string.</returns>
        private static string EscapeQuotes(string unescaped_text)
        {
            return unescaped_text.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Converts an EntryNameSearchTypes value to a character which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <param name="entry_type">The entry type to convert.</param>
        /// <returns>The corresponding character for the entry.</returns>
        private static string EntryTypeToCode(EntryNameSearchTypes entry_type)
        {
            switch (entry_type)
            {
                case EntryNameSearchTypes.Document:
                    return "D";
                case EntryNameSearchTypes.Folder:
                    return "F";
                case EntryNameSearchTypes.Shortcut:
                    return "S";
                default:
                    throw new ArgumentException("Value is not supported", nameof(entry_type));
            }
        }
        #endregion

        #region PUBLIC ENTRYNAMESEARCHFILTER METHODS

        /// <summary>
        /// Returns the text string representation of the search filter which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <returns>A string representation of the search filter.</returns>
        public string ToSearchString()
        {
            if (string.IsNullOrEmpty(NameQuery))
            {
                throw new InvalidOperationException("Entry name query is null or empty");
            }

            var unescaped_query = EscapeQuotes(NameQuery);
            var type_string = "";

            if (EntryTypes.Count > 0)
            {
                var entry_types = EntryTypes.NonNull().Distinct().Select(EntryTypeToCode);
                type_string = $", Type={string.Concat(entry_types)}";
            }

            return $"{{LF:Name=\"{unescaped_query}\"{type_string}}}";
        }
        #endregion
    }
}
