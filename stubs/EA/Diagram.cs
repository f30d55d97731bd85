// Stands in for Enterprise Architect's automation interface (EA.Diagram, EA.DiagramObject).
using System.Collections.Generic;

namespace EA
{
    public class Diagram
    {
        private readonly List<DiagramObject> _diagramObjects = new List<DiagramObject>();

        internal Diagram(int diagramId)
        {
            DiagramID = diagramId;
            DiagramGUID = Repository.NewGuid();
        }

        public int DiagramID { get; }
        public string DiagramGUID { get; }
        public string Name { get; set; }

        /// <summary>
        /// The type given to AddNew, e.g. "GSCAM Toolbox::Use Case Overview".
        /// </summary>
        public string MetaType { get; set; }
        public int PackageID { get; set; }

        public Collection DiagramObjects
        {
            get { return Collection.Over(_diagramObjects, (name, type) => new DiagramObject { DiagramID = DiagramID }); }
        }

        public bool Update()
        {
            return true;
        }
    }

    /// <summary>
    /// A new object is 100 wide and 60 high at the diagram's origin.
    /// </summary>
    public class DiagramObject
    {
        public int ElementID { get; set; }
        public int DiagramID { get; set; }
        public int left { get; set; }
        public int top { get; set; }
        public int right { get; set; } = 100;
        public int bottom { get; set; } = 60;

        public bool Update()
        {
            return true;
        }
    }
}
