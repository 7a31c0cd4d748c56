using System;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Thrown when the Laserfiche SDK runtime is not installed.
    /// </summary>
    internal class RuntimeNotFoundException : Exception
    {
        public RuntimeNotFoundException(string message) : base(message)
        {
        }
    }
}
