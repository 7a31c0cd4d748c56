using System;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Thrown when signing in to the repository fails.
    /// </summary>
    internal class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
