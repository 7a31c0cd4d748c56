namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// A class that stores information about a tag.
    /// </summary>
    internal class TagInfo
    {
        /// <summary>
        /// The full path name of the tag.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of the tag.
        /// </summary>
        public string Description { get; set; }
    }
}
