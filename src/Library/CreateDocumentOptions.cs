using System.Collections.Generic;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Options for creating or changing a document.
    /// </summary>
    internal class CreateDocumentOptions
    {
        /// <summary>
        /// The name of the new document.
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Whether the server renames the document when the name is taken.
        /// </summary>
        public bool AutoRename { get; set; }

        /// <summary>
        /// The volume; empty for the parent folder's volume.
        /// </summary>
        public string VolumeName { get; set; }

        /// <summary>
        /// The template; empty for none.
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// The validated template field values.
        /// </summary>
        public IEnumerable<FieldValue> FieldValues { get; set; }

        /// <summary>
        /// The names of the tags to assign.
        /// </summary>
        public IEnumerable<string> TagNames { get; set; }

        /// <summary>
        /// The links to create.
        /// </summary>
        public IEnumerable<LinkValue> Links { get; set; }

        /// <summary>
        /// Whether the file is imported as an electronic file rather than as pages.
        /// </summary>
        public bool ImportAsElectronicFile { get; set; }

        /// <summary>
        /// Whether searchable text is generated for the pages.
        /// </summary>
        public bool OcrPages { get; set; }

        /// <summary>
        /// The OCR options.
        /// </summary>
        public OcrOptions OcrOptions { get; set; }
    }
}
