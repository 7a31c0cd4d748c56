using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Keeps connected Laserfiche clients for reuse. Acquire hands back an idle client made for
    /// equal settings, else a new one; disposing the IPooledConnection hands the client back.
    /// </summary>
    internal class ConnectionPool : IDisposable
    {
        #region Fields

        private readonly int _maxSize;
        private readonly object _lock = new object();
        private readonly List<PooledConnection> _idle = new List<PooledConnection>();
        private readonly List<ILaserficheClient> _clients = new List<ILaserficheClient>();
        private bool _isDisposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="max_size">The most idle clients kept; others handed back are disposed.</param>
        public ConnectionPool(int max_size)
        {
            _maxSize = max_size;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a connected client for the settings: an idle one made for equal settings, else a
        /// new one from SessionManager.
        /// </summary>
        /// <param name="logger">The logger the client uses from now on.</param>
        /// <param name="connection_settings">Settings for the connection.</param>
        /// <returns>The pooled connection; dispose it to hand the client back.</returns>
        public IPooledConnection Acquire(ILogger logger, ConnectionSettings connection_settings)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    throw new ObjectDisposedException(nameof(ConnectionPool));

                foreach (var idle in _idle.Where(c => c.Parameters.Equals(connection_settings)).ToList())
                {
                    _idle.Remove(idle);
                    idle.Instance.Logger = logger;
                    if (idle.Instance.IsConnected)
                    {
                        logger.LogDebugMessage(LogLevel.Minor, "Reusing pooled Laserfiche connection");
                        return new PooledConnection(this, idle.Instance, idle.Parameters);
                    }

                    _clients.Remove(idle.Instance);
                    idle.Instance.Dispose();
                }
            }

            var client = SessionManager.CreateSession(logger, connection_settings);
            lock (_lock)
            {
                _clients.Add(client);
            }
            return new PooledConnection(this, client, connection_settings);
        }

        /// <summary>
        /// Disposes every client made by the pool, idle or in use.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _isDisposed = true;
                _idle.Clear();
                foreach (var client in _clients)
                    client.Dispose();
                _clients.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes a client back: kept while it is connected and there is room, else disposed.
        /// </summary>
        private void Release(PooledConnection connection)
        {
            lock (_lock)
            {
                if (!_isDisposed && !connection.Instance.IsDisposed && _idle.Count < _maxSize && connection.Instance.IsConnected)
                {
                    _idle.Add(connection);
                    return;
                }

                _clients.Remove(connection.Instance);
                connection.Instance.Dispose();
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A client lent out by the pool.
        /// </summary>
        private class PooledConnection : IPooledConnection
        {
            private ConnectionPool _pool;

            public PooledConnection(ConnectionPool pool, ILaserficheClient instance, ConnectionSettings parameters)
            {
                _pool = pool;
                Instance = instance;
                Parameters = parameters;
            }

            public ILaserficheClient Instance { get; }

            public ConnectionSettings Parameters { get; }

            /// <summary>
            /// Hands the client back once; later calls do nothing.
            /// </summary>
            public void Dispose()
            {
                _pool?.Release(this);
                _pool = null;
            }
        }

        #endregion
    }
}
