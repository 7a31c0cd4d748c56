namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// A model that stores information about an entry.
    /// Used instead of the Laserfiche Client API's EntryInfo object due to issues reading the EntryType property.
    /// </summary>
    internal class EntryInfo
    {
        /// <summary>
        /// The ID of the entry.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// The title of the entry.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The full path of the entry.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The MIME type of the entry (if any).
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// The type of the entry.
        /// </summary>
        public EntryTypes EntryType { get; set; }

        /// <summary>
        /// Whether or not the entry is locked.
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
