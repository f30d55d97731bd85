// Stands in for Enterprise Architect's automation interface (EA.IDualConnector, EA.Connector).
namespace EA
{
    public interface IDualConnector
    {
        int ClientID { get; set; }
        int SupplierID { get; set; }
    }

    public class Connector : IDualConnector
    {
        internal Connector(int connectorId)
        {
            ConnectorID = connectorId;
        }

        public int ConnectorID { get; }
        public string Name { get; set; }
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

        /// <summary>
        /// At first the element whose Connectors added the connector.
        /// </summary>
        public int ClientID { get; set; }
        public int SupplierID { get; set; }

        public bool Update()
        {
            return true;
        }
    }
}
