using System;
using Laserfiche.DocumentServices;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// An OCR engine lent out by OcrEngineManager. Disposing hands the engine back, unless it was
    /// terminated: a terminated engine is disposed and never handed out again.
    /// </summary>
    internal class OcrEngineWrapper : IDisposable
    {
        private bool _isTerminated;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine">The engine.</param>
        public OcrEngineWrapper(OcrEngine engine)
        {
            Instance = engine;
        }

        /// <summary>
        /// The engine.
        /// </summary>
        public OcrEngine Instance { get; private set; }

        /// <summary>
        /// Disposes the engine, so that it is not reused.
        /// </summary>
        public void Terminate()
        {
            Instance?.Dispose();
            _isTerminated = true;
        }

        public void Dispose()
        {
            if (Instance != null && !_isTerminated)
                OcrEngineManager.Release(Instance);

            Instance = null;
        }
    }
}
