using System;

namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// A search filter for performing a full text search against items in a repository.
    /// </summary>
    internal class TextSearchFilter : ILFSearchFilter
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text_query">Text Syntax: A list of words to find, each enclosed by a pair of (English) quotation marks and separated by a single space.</param>
        public TextSearchFilter(string text_query)
        {
            TextQuery = text_query;
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The query text.
        /// </summary>
        public string TextQuery { get; set; }
        #endregion

        #region INTERNAL STATIC METHODS

        /// <summary>
        /// Escapes quotes in a string.
        /// </summary>
        /// <param name="unescaped_text">The string to escape quotes in.</param>
        /// <returns>The escaped string.</returns>
        private static string EscapeQuotes(string unescaped_text)
        {
            // Quotes are doubled so the query can sit inside the outer quotes added by
            // ToSearchString.
            return unescaped_text.Replace("\"", "\"\"");
        }
        #endregion

        #region PUBLIC TEXTSEARCHFILTER METHODS

        /// <summary>
        /// Returns the text string representation of the search filter which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <returns>A string representation of the search filter.</returns>
        public string ToSearchString()
        {
            // An empty query is rejected instead of being turned into an empty phrase search.
            if (string.IsNullOrEmpty(TextQuery))
            {
                throw new InvalidOperationException("Text query is null or empty");
            }

            var unescaped_query = EscapeQuotes(TextQuery);

            // The whole query is wrapped in one pair of quotes. For example, say "hi" becomes "say
            // ""hi""".
            return $"\"{unescaped_query}\"";
        }
        #endregion
    }
}
