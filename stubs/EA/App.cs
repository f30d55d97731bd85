// Stands in for Enterprise Architect's automation interface (EA.App, EA.EventProperties,
// EA.EventProperty and the enums the add-in names).
using System.Linq;

namespace EA
{
    public class App
    {
        public Repository Repository { get; set; }
    }

    /// <summary>
    /// The properties EA hands to an event, such as "DiagramID" to EA_OnPostNewDiagram.
    /// </summary>
    public class EventProperties
    {
        private readonly EventProperty[] _properties;

        public EventProperties(params EventProperty[] properties)
        {
            _properties = properties;
        }

        public EventProperty Get(object index)
        {
            return _properties.FirstOrDefault(property => Equals(property.Name, index));
        }
    }

    public class EventProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public enum ObjectType
    {
        otNone,
        otPackage,
        otElement,
        otDiagram,
        otConnector
    }

    public enum EnumScenarioDiagramType
    {
        sdActivity
    }
}
