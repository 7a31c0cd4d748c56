using System.Collections.Generic;
using Laserfiche.DocumentServices;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Hands out OCR engines and reuses them from one document to the next.
    /// </summary>
    internal static class OcrEngineManager
    {
        #region Fields

        private static readonly object _lock = new object();
        private static readonly Stack<OcrEngine> _idleEngines = new Stack<OcrEngine>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets an idle engine, or a new one. Dispose the wrapper to hand the engine back.
        /// </summary>
        /// <param name="logger">A logger instance.</param>
        /// <returns>The engine's wrapper.</returns>
        public static OcrEngineWrapper Acquire(ILogger logger)
        {
            lock (_lock)
            {
                if (_idleEngines.Count > 0)
                {
                    logger.LogDebugMessage(LogLevel.Minor, "Reusing OCR engine");
                    return new OcrEngineWrapper(_idleEngines.Pop());
                }
            }

            logger.LogDebugMessage(LogLevel.Minor, "Creating OCR engine");
            return new OcrEngineWrapper(new OcrEngine());
        }

        /// <summary>
        /// Disposes the idle engines.
        /// </summary>
        /// <param name="logger">A logger instance.</param>
        public static void Shutdown(ILogger logger)
        {
            lock (_lock)
            {
                logger.LogDebugMessage(LogLevel.Minor, $"Shutting down {_idleEngines.Count} OCR engine(s)");
                while (_idleEngines.Count > 0)
                    _idleEngines.Pop().Dispose();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Takes an engine back for reuse.
        /// </summary>
        internal static void Release(OcrEngine engine)
        {
            lock (_lock)
            {
                _idleEngines.Push(engine);
            }
        }

        #endregion
    }
}
