using Laserfiche.RepositoryAccess;

namespace PriraTor.Connectors.Laserfiche.Library.Extensions
{
    internal static class DocumentInfoExtensions
    {
        #region PUBLIC STATIC METHODS

        /// <summary>
        /// A method for determining whether a document is checked out by the current user.
        /// </summary>
        public static bool IsCheckedOutByMe(this DocumentInfo document_info, Session session)
        {
            // Both conditions are required, so a document that is not checked out never counts as
            // the user's, even if CheckedOutBy matches.
            return document_info.IsCheckedOut && document_info.CheckedOutBy == session.UserIdentity;
        }
        #endregion
    }
}
