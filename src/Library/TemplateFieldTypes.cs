namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Defines template field types.
    /// </summary>
    internal enum TemplateFieldTypes
    {
        /// <summary>
        /// String field type.
        /// </summary>
        String,

        /// <summary>
        /// Date field type.
        /// </summary>
        Date,

        /// <summary>
        /// DateTime field type.
        /// </summary>
        DateTime,

        /// <summary>
        /// List field type.
        /// </summary>
        List,

        /// <summary>
        /// Long field type.
        /// </summary>
        Long,

        /// <summary>
        /// Number field type.
        /// </summary>
        Number,

        /// <summary>
        /// Short field type.
        /// </summary>
        Short,

        /// <summary>
        /// Time field type.
        /// </summary>
        Time,

        /// <summary>
        /// Data field type.
        /// </summary>
        Data,

        /// <summary>
        /// Unknown field type.
        /// </summary>
        Unknown
    }
}
