namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// Defines types of entry name search.
    /// </summary>
    internal enum EntryNameSearchTypes
    {
        /// <summary>
        /// Search on Document names.
        /// </summary>
        Document,

        /// <summary>
        /// Search on Folder names.
        /// </summary>
        Folder,

        /// <summary>
        /// Search on Shortcut names.
        /// </summary>
        Shortcut
    }
}
