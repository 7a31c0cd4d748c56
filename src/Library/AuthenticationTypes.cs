namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Defines types of the authentication.
    /// </summary>
    public enum AuthenticationTypes
    {
        /// <summary>
        /// Laserfiche server is used for authentication.
        /// </summary>
        Laserfiche,

        /// <summary>
        /// Windows is used for authentication.
        /// For this type of authentication UserName and Password is not used.
        /// </summary>
        Windows
    }
}
