namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Defines types entry types.
    /// </summary>
    internal enum EntryTypes
    {
        /// <summary>
        /// Document is a regular document entry.
        /// </summary>
        Document,

        /// <summary>
        /// Folder is a regular folder entry.
        /// </summary>
        Folder,

        /// <summary>
        /// Series is a compound document
        /// that contains subcomponents.
        /// </summary>
        Series,

        /// <summary>
        /// Shortcut is a link to the entry
        /// stored in a different folder.
        /// </summary>
        Shortcut
    }
}
