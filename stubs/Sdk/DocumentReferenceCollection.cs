// Stand-in for the connector host's SDK: the host's collection of document references.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// A document reference.
    /// </summary>
    public class DocumentReference : IDocumentReference
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayValue { get; set; }

        public string InternalValue { get; set; }

        public string ExternalValue { get; set; }

        public DocumentReferenceTypes Type { get; set; }
    }

    /// <summary>
    /// The references of a job.
    /// </summary>
    public class DocumentReferenceCollection : IDocumentReferenceCollection
    {
        private readonly List<IDocumentReference> _items = new List<IDocumentReference>();

        public void Add(string id, string name, string display_value, string internal_value, string external_value, DocumentReferenceTypes type)
        {
            _items.Add(new DocumentReference { Id = id, Name = name, DisplayValue = display_value, InternalValue = internal_value, ExternalValue = external_value, Type = type });
        }

        public bool ContainsType(DocumentReferenceTypes type)
        {
            return _items.Any(i => i.Type == type);
        }

        public IDocumentReference FirstItemByType(DocumentReferenceTypes type)
        {
            return _items.FirstOrDefault(i => i.Type == type);
        }

        public IEnumerator<IDocumentReference> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
