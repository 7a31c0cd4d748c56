using System;

namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// A search filter for performing a search against items within a folder tree in a repository.
    /// </summary>
    internal class WithinFolderSearchFilter : ILFSearchFilter
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="entry_path">The folder path from which to search within.</param>
        public WithinFolderSearchFilter(string entry_path = "")
        {
            EntryPath = entry_path;
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The folder path from which to search within.
        /// </summary>
        public string EntryPath { get; set; }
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
        #endregion

        #region PUBLIC WITHINFOLDERSEARCHFILTER METHODS

        /// <summary>
        /// Returns the text string representation of the search filter which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <returns>A string representation of the search filter.</returns>
        public string ToSearchString()
        {
            if (string.IsNullOrEmpty(EntryPath))
            {
                throw new InvalidOperationException("Entry path is null or empty");
            }
            var unescaped_query = EscapeQuotes(EntryPath);

            return $"{{LF:Lookin=\"{unescaped_query}\", Subfolders=Y}}";
        }
        #endregion
    }
}
