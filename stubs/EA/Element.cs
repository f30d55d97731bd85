// Stands in for Enterprise Architect's automation interface (EA.Element).
using System.Collections.Generic;

namespace EA
{
    public class Element
    {
        private readonly Repository _repository;
        private readonly List<TaggedValue> _taggedValues = new List<TaggedValue>();
        private readonly List<Scenario> _scenarios = new List<Scenario>();

        internal Element(Repository repository, int elementId)
        {
            _repository = repository;
            ElementID = elementId;
            ElementGUID = Repository.NewGuid();
        }

        public int ElementID { get; }
        public string ElementGUID { get; }
        public string Name { get; set; }

        /// <summary>
        /// As given to AddNew, e.g. "GSCAM::Use Case", "Node" or "Port".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// One value, shared with StereotypeEx.
        /// </summary>
        public string Stereotype { get; set; } = "";

        public string StereotypeEx
        {
            get { return Stereotype; }
            set { Stereotype = value; }
        }

        public int Subtype { get; set; }
        public int PropertyType { get; set; }
        public string Gentype { get; set; } = "";
        public string Notes { get; set; } = "";
        public int ClassifierID { get; set; }
        public int ParentID { get; set; }
        public int PackageID { get; set; }
        public string RunState { get; set; } = "";

        public Collection TaggedValues
        {
            get { return Collection.Over(_taggedValues, (name, value) => new TaggedValue { Name = name, FQName = name, Value = value }); }
        }

        /// <summary>
        /// Every connector with this element at either end.
        /// </summary>
        public Collection Connectors
        {
            get { return _repository.ConnectorsOf(ElementID); }
        }

        /// <summary>
        /// The child elements; a new one gets this element as owner and its package.
        /// </summary>
        public Collection Elements
        {
            get { return _repository.ElementsIn(element => element.ParentID == ElementID, PackageID, ElementID); }
        }

        /// <summary>
        /// The children of type Port or Part.
        /// </summary>
        public Collection EmbeddedElements
        {
            get { return _repository.ElementsIn(element => element.ParentID == ElementID && (element.Type == "Port" || element.Type == "Part"), PackageID, ElementID); }
        }

        public Collection Scenarios
        {
            get { return Collection.Over(_scenarios, (name, type) => new Scenario { Name = name, Type = type }); }
        }

        public bool Update()
        {
            return true;
        }
    }
}
