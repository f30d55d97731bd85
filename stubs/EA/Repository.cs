// Stands in for Enterprise Architect's automation interface (EA.Repository): an in-memory
// repository with the members the add-in and Toolbox.Core call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace EA
{
    public class Repository
    {
        internal readonly List<Package> PackageList = new List<Package>();
        internal readonly List<Element> ElementList = new List<Element>();
        internal readonly List<Diagram> DiagramList = new List<Diagram>();
        internal readonly List<Connector> ConnectorList = new List<Connector>();

        private int _lastPackageId;
        private int _lastElementId;
        private int _lastDiagramId;
        private int _lastConnectorId;

        /// <summary>
        /// Open diagrams in the order they were opened; the last is the current one.
        /// </summary>
        private readonly List<int> _openDiagramIds = new List<int>();
        private readonly List<Element> _treeSelection = new List<Element>();
        private readonly Dictionary<string, Form> _addinWindows = new Dictionary<string, Form>();
        private Project _project;

        /// <summary>
        /// Only stored here and changes nothing; in EA, setting it speeds up many AddNew calls in a
        /// row.
        /// </summary>
        public bool BatchAppend { get; set; }

        /// <summary>
        /// The root packages.
        /// </summary>
        public Collection Models
        {
            get { return PackagesIn(0); }
        }

        public Element GetElementByID(int elementId)
        {
            // An unknown ID gives null here, whereas EA throws; the same holds for the package and
            // diagram lookups below.
            return ElementList.FirstOrDefault(element => element.ElementID == elementId);
        }

        public Package GetPackageByID(int packageId)
        {
            return PackageList.FirstOrDefault(package => package.PackageID == packageId);
        }

        public Diagram GetDiagramByID(int diagramId)
        {
            return DiagramList.FirstOrDefault(diagram => diagram.DiagramID == diagramId);
        }

        public void OpenDiagram(int diagramId)
        {
            _openDiagramIds.Remove(diagramId);
            _openDiagramIds.Add(diagramId);
        }

        public void CloseDiagram(int diagramId)
        {
            _openDiagramIds.Remove(diagramId);
        }

        /// <summary>
        /// The diagram last opened and not closed since, else null.
        /// </summary>
        public Diagram GetCurrentDiagram()
        {
            return _openDiagramIds.Count == 0 ? null : GetDiagramByID(_openDiagramIds.Last());
        }

        /// <summary>
        /// Selects the element in the project browser.
        /// </summary>
        public void ShowInProjectView(object item)
        {
            // Only an element is kept: passing a package or diagram just clears the selection
            // here, while EA selects that item in the browser.
            _treeSelection.Clear();
            if (item is Element element)
            {
                _treeSelection.Add(element);
            }
        }

        public Collection GetTreeSelectedElements()
        {
            return Collection.Over(_treeSelection, (name, type) => (Element)null);
        }

        public Project GetProjectInterface()
        {
            return _project ?? (_project = new Project(this));
        }

        /// <summary>
        /// Runs the SQL on SQLite over a table t_object filled from the elements and answers in
        /// EA's XML form, each column's tag spelled as the query spells it.
        /// </summary>
        public string SQLQuery(string sql)
        {
            // Only t_object with these nine columns exists here; EA runs the query on its whole
            // database, so a query on any other table or column fails here though it works in EA.
            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE t_object (Object_ID INTEGER, Object_Type TEXT, Name TEXT, Stereotype TEXT, "
                        + "Classifier INTEGER, RunState TEXT, Package_ID INTEGER, ParentID INTEGER, ea_guid TEXT)";
                    create.ExecuteNonQuery();
                }
                foreach (Element element in ElementList)
                {
                    using (var insert = connection.CreateCommand())
                    {
                        insert.CommandText = "INSERT INTO t_object VALUES (@id, @type, @name, @stereotype, @classifier, @runState, @package, @parent, @guid)";
                        insert.Parameters.AddWithValue("@id", element.ElementID);
                        insert.Parameters.AddWithValue("@type", element.Type ?? "");
                        insert.Parameters.AddWithValue("@name", element.Name ?? "");
                        insert.Parameters.AddWithValue("@stereotype", element.Stereotype ?? "");
                        insert.Parameters.AddWithValue("@classifier", element.ClassifierID);
                        insert.Parameters.AddWithValue("@runState", element.RunState ?? "");
                        insert.Parameters.AddWithValue("@package", element.PackageID);
                        insert.Parameters.AddWithValue("@parent", element.ParentID);
                        insert.Parameters.AddWithValue("@guid", element.ElementGUID);
                        insert.ExecuteNonQuery();
                    }
                }

                var data = new XElement("Data");
                using (var query = connection.CreateCommand())
                {
                    query.CommandText = sql;
                    using (var reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            data.Add(new XElement("Row", Enumerable.Range(0, reader.FieldCount)
                                .Select(i => new XElement(AsSpelledIn(sql, reader.GetName(i)), reader.GetValue(i)))));
                        }
                    }
                }
                return new XElement("EADATA", new XElement("Dataset_0", data)).ToString();
            }
        }

        /// <summary>
        /// SQLite names a column as the table declares it; EA answers with the query's spelling.
        /// </summary>
        private static string AsSpelledIn(string sql, string column)
        {
            Match spelled = Regex.Match(sql, @"\b" + Regex.Escape(column) + @"\b", RegexOptions.IgnoreCase);
            return spelled.Success ? spelled.Value : column;
        }

        /// <summary>
        /// Creates the control whose ProgId or full type name is controlId, as COM would, inside a
        /// hidden window titled title. Null when no loaded type fits.
        /// </summary>
        public object AddWindow(string title, string controlId)
        {
            // Types are found by reflection among the loaded assemblies, not through the COM
            // registry, so no registration is needed here but the control's assembly must already
            // be loaded.
            Type controlType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .FirstOrDefault(type => type.FullName == controlId
                    || type.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(progId => progId.Value == controlId));
            if (controlType == null)
            {
                return null;
            }

            var control = (Control)Activator.CreateInstance(controlType);
            control.Dock = DockStyle.Fill;
            var window = new Form { Text = title };
            window.Controls.Add(control);
            // Closing only hides the window, as closing a docked window in EA does.
            window.FormClosing += (sender, e) =>
            {
                e.Cancel = true;
                window.Hide();
            };
            _addinWindows[title] = window;
            return control;
        }

        public void ShowAddinWindow(string title)
        {
            Form window;
            if (_addinWindows.TryGetValue(title, out window))
            {
                window.Show();
                window.Activate();
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }

        #region In-memory store
        internal static string NewGuid()
        {
            return "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        }

        internal Collection PackagesIn(int parentId)
        {
            return new Collection(() => PackageList.Where(package => package.ParentID == parentId), (name, type) =>
            {
                var package = new Package(this, ++_lastPackageId, parentId) { Name = name };
                PackageList.Add(package);
                return package;
            }, package => PackageList.Remove((Package)package));
        }

        /// <summary>
        /// The elements that filter takes; a new one goes into packageId under the owner parentId.
        /// </summary>
        internal Collection ElementsIn(Func<Element, bool> filter, int packageId, int parentId)
        {
            return new Collection(() => ElementList.Where(filter), (name, type) =>
            {
                var element = new Element(this, ++_lastElementId) { Name = name, Type = type, PackageID = packageId, ParentID = parentId };
                ElementList.Add(element);
                return element;
            }, element => ElementList.Remove((Element)element));
        }

        internal Collection DiagramsIn(int packageId)
        {
            return new Collection(() => DiagramList.Where(diagram => diagram.PackageID == packageId), (name, type) =>
            {
                var diagram = new Diagram(++_lastDiagramId) { Name = name, MetaType = type, PackageID = packageId };
                DiagramList.Add(diagram);
                return diagram;
            }, diagram => DiagramList.Remove((Diagram)diagram));
        }

        /// <summary>
        /// Every connector with the element at either end; a new one starts at the element.
        /// </summary>
        internal Collection ConnectorsOf(int elementId)
        {
            return new Collection(() => ConnectorList.Where(connector => connector.ClientID == elementId || connector.SupplierID == elementId), (name, type) =>
            {
                var connector = new Connector(++_lastConnectorId) { Name = name, Type = type, ClientID = elementId };
                ConnectorList.Add(connector);
                return connector;
            }, connector => ConnectorList.Remove((Connector)connector));
        }
        #endregion
    }
}
