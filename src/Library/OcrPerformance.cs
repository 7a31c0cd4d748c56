namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Performance of OCR documents.
    /// </summary>
    public enum OcrPerformance
    {
        /// <summary>
        /// Improves accuracy at the expense of speed.
        /// </summary>
        Accuracy,

        /// <summary>
        /// Balances the speed and accuracy of the OCR.
        /// </summary>
        Balanced,

        /// <summary>
        /// Improves speed at the expense of accuracy.
        /// </summary>
        Speed
    }
}
