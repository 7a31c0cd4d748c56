using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Laserfiche.Library.Search
{
    /// <summary>
    /// A search filter which contains a list of sub search filters which are combined via logical operators into an extendable group.
    /// </summary>
    internal class GroupSearchFilter : ILFSearchFilter
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupSearchFilter()
        {
            // An empty group is valid to build, but ToSearchString throws until at least one item
            // is added.
            Items = new List<ILFSearchFilter>();
            // And is the default, so items added without setting Operator must all match.
            Operator = GroupSearchLogicalOperators.And;
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The filters within this group filter.
        /// </summary>
        public IList<ILFSearchFilter> Items { get; }

        /// <summary>
        /// The logical operatory to be applied to the filters within this group filter.
        /// </summary>
        public GroupSearchLogicalOperators Operator { get; set; }
        #endregion

        #region INTERNAL STATIC METHODS

        /// <summary>
        /// Converts a GroupSearchLogicalOperators value to a character which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <param name="logical_operator">The logical operator to convert.</param>
        /// <returns>The corresponding character for the logical operator.</returns>
        private static string LogicalOperatorToChar(GroupSearchLogicalOperators logical_operator)
        {
            // Any value without a case, such as an undefined cast integer, throws here rather than
            // producing a malformed query.
            switch (logical_operator)
            {
                case GroupSearchLogicalOperators.And:
                    return "&";
                case GroupSearchLogicalOperators.Or:
                    return "|";
                default:
                    throw new ArgumentException("Value is not supported", nameof(logical_operator));
            }
        }
        #endregion

        #region PUBLIC GROUPSEARCHFILTER METHODS

        /// <summary>
        /// Returns the text string representation of the search filter which can be interpreted by the Laserfiche SDK.
        /// </summary>
        /// <returns>A string representation of the search filter.</returns>
        public string ToSearchString()
        {
            // An empty group would render as "()", so it is rejected instead.
            if (Items.Count == 0)
            {
                throw new InvalidOperationException("No items have been added to the group filter");
            }

            // Each child renders in list order, so a nested group or any child that throws stops
            // the whole string.
            var search_strings = Items.Select(filter => filter.ToSearchString());
            var logical_operator = $" {LogicalOperatorToChar(Operator)} ";

            // Parentheses keep each group's operator scoped when groups are nested. For example,
            // two items with Or give "(a | b)".
            return $"({string.Join(logical_operator, search_strings)})";
        }
        #endregion
    }
}
