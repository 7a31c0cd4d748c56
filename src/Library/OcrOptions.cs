using System;
using System.Linq;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Options for the OCR engine.
    /// </summary>
    internal class OcrOptions
    {
        /// <summary>
        /// The performance name that leaves the engine's own mode.
        /// </summary>
        public const string DEFAULT_PERFORMANCE = "Default";

        /// <summary>
        /// The names the "OCR Performance" list offers: "Default" first, then the OcrPerformance names.
        /// </summary>
        public static readonly string[] OCR_OPTIONS = new[] { DEFAULT_PERFORMANCE }.Concat(Enum.GetNames(typeof(OcrPerformance))).ToArray();

        /// <summary>
        /// The performance; null leaves the engine's own mode.
        /// </summary>
        public OcrPerformance? Performance { get; set; }

        /// <summary>
        /// Whether the engine removes column layout.
        /// </summary>
        public bool Decolumnise { get; set; }

        /// <summary>
        /// Converts a name of OCR_OPTIONS to a performance; "Default" gives null.
        /// </summary>
        /// <param name="performance_name">The name.</param>
        /// <returns>The performance, or null for "Default".</returns>
        public static OcrPerformance? PerformanceNameToEnum(string performance_name)
        {
            if (performance_name == DEFAULT_PERFORMANCE)
                return null;

            return (OcrPerformance)Enum.Parse(typeof(OcrPerformance), performance_name);
        }
    }
}
