namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// Defines group search logical operators.
    /// </summary>
    internal enum GroupSearchLogicalOperators
    {
        /// <summary>
        /// "AND": Both sub-search strings must succeed.
        /// </summary>
        And,

        /// <summary>
        /// "OR": Either sub-search string or both must succeed.
        /// </summary>
        Or
    }
}
