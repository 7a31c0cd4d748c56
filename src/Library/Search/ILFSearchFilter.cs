namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// Search takes its query only from ToSearchString, so each filter must build a complete search
    /// string by itself.
    /// </summary>
    internal interface ILFSearchFilter
    {
        /// <summary>
        /// Builds search string from filter properties.
        /// </summary>
        /// <returns>Search string.</returns>
        string ToSearchString();
    }
}
