using System;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Pairs a client with the ConnectionSettings it was made for, so a caller can compare
    /// Parameters before reusing Instance. Disposing this wrapper ends its use of the pooled
    /// connection.
    /// </summary>
    internal interface IPooledConnection : IDisposable
    {
        /// <summary>
        /// Laserfiche client instance.
        /// </summary>
        ILaserficheClient Instance { get; }

        /// <summary>
        /// Connection parameters.
        /// </summary>
        ConnectionSettings Parameters { get; }
    }
}
