namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Defines types of document action.
    /// </summary>
    internal enum DocumentActions
    {
        /// <summary>
        /// Document is saved as new version.
        /// </summary>
        NewVersion,

        /// <summary>
        /// Document is changed by replacing existing pages.
        /// </summary>
        ReplacePages,

        /// <summary>
        /// Document is changed by adding pages to the end of document.
        /// </summary>
        AppendPages,

        /// <summary>
        /// Document is changed by adding pages to the beginning of document.
        /// </summary>
        PrependPages
    }
}
