/*
 * Provides Enterprise Architect (EA) automation helpers that read SGAM-tagged model elements, turn
 * them into transform trees, and write packages, connectors, diagrams and scenarios back into the
 * repository. Extraction walks either the current diagram or the package tree and records each
 * qualifying element with the elements linked to it. AddTransformItems turns those records into
 * TransformItem trees. TransformModel and ProcessTransformItems then create missing elements,
 * root-to-item connectors and diagrams. The instance and port helpers share one static element
 * cache that InstantiateElement and LinkElement clear when they end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GSCAMToolbox.Model;
using Toolbox.Core.Helpers;
using Toolbox.Core.Logic;
using EA;

namespace GSCAMToolbox.Logic
{
    public static class ModelElementLogic
    {
        #region Private fields
        /// <summary>
        /// Prefix of the package TransformModel creates under the first model. An item named "Grid"
        /// gives the package "Transformations_Grid".
        /// </summary>
        private const string RootPackageName = "Transformations";

        /// <summary>
        /// The first stereotype of each entry is the element type passed to AddNew
        /// (GetGenericTypeFromElementType). The second one, when present, is the stereotype written
        /// back (GetStereotypeFromElementType). Reverse lookup matches only the last one, so
        /// HighLevelUseCase is created as "GSCAM::Use Case" and stereotyped "GSCAM::High Level Use
        /// Case".
        /// </summary>
        private static readonly Dictionary<ElementTypes, string[]> ElementToStereotypeMap = new Dictionary<ElementTypes, string[]>
        {
            { ElementTypes.HighLevelUseCase, new[] { "GSCAM::Use Case", "GSCAM::High Level Use Case" } },
            { ElementTypes.UseCase, new[] { "GSCAM::Use Case" } },
            { ElementTypes.Component, new[] { "Node" } }
        };

        /// <summary>
        /// Only HighLevelUseCase has a default child type here. GetDefaultChildElementType gives
        /// Component for every other type.
        /// </summary>
        private static readonly Dictionary<ElementTypes, ElementTypes> ElementToChildElementMap = new Dictionary<ElementTypes, ElementTypes>
        {
            { ElementTypes.HighLevelUseCase, ElementTypes.UseCase }
        };

        /// <summary>
        /// Diagram type used for a root diagram of the given element type. Unmapped types get the
        /// composite structure diagram type in GetDiagramTypeFromElementType.
        /// </summary>
        private static readonly Dictionary<ElementTypes, string> ElementToDiagramTypeMap = new Dictionary<ElementTypes, string>
        {
            { ElementTypes.HighLevelUseCase, "GSCAM Toolbox::Use Case Overview" }
        };

        /// <summary>
        /// Maps a matrix type name to the diagram that holds the matrix. Unmapped names fall back
        /// in GetDiagramTypeFromMatrixType.
        /// </summary>
        private static readonly Dictionary<string, string> MatrixToDiagramTypeMap = new Dictionary<string, string>
        {
            { "Problem Space Overview", "GSCAM Toolbox::Problem Space Overview" }
        };

        /// <summary>
        /// Two-level lookup from the root item's type to the linked item's type, giving the
        /// connector stereotype. "Association" is turned into a connector type with no stereotype
        /// by ProcessTransformItems. Pairs not listed, in either level, yield "trace".
        /// </summary>
        private static readonly Dictionary<ElementTypes, Dictionary<ElementTypes, string>> ElementToElementConnectionTypeMap
            = new Dictionary<ElementTypes, Dictionary<ElementTypes, string>>
        {
            {
                ElementTypes.BusinessUseCase, new Dictionary<ElementTypes, string> {
                    { ElementTypes.BusinessUseCase, "invokes" },
                    { ElementTypes.HighLevelUseCase, "invokes" },
                    { ElementTypes.PrimaryUseCase, "invokes" },
                    { ElementTypes.BusinessActor, "Association" } } },
            {
                ElementTypes.HighLevelUseCase, new Dictionary<ElementTypes, string>()
                {
                    { ElementTypes.HighLevelUseCase, "invokes" },
                    { ElementTypes.PrimaryUseCase, "invokes" },
                    { ElementTypes.BusinessActor, "Association" },
                    { ElementTypes.LogicalActor, "Association" }
                }
            },
            {
                ElementTypes.PrimaryUseCase, new Dictionary<ElementTypes, string> {
                    { ElementTypes.PrimaryUseCase, "invokes" },
                    { ElementTypes.LogicalActor, "Association" } } },
            {
                ElementTypes.BusinessActor, new Dictionary<ElementTypes, string> {
                    { ElementTypes.LogicalActor, "trace" } } },
            {
                ElementTypes.LogicalActor, new Dictionary<ElementTypes, string> {
                    { ElementTypes.Component, "trace" } } }
        };
        #endregion

        #region Create
        /// <summary>
        /// Returns an empty list when no diagram is open. Each diagram object is kept only if its
        /// element carries a tagged value whose fully qualified name starts with "SGAM::" and has
        /// an accepted type. No GUID check is made here, unlike TraverseElements.
        /// </summary>
        public static List<ModelElement> ExtractElementsFromDiagram(Repository repository)
        {
            var returnValue = new List<ModelElement>();
            Diagram diagram = repository.GetCurrentDiagram();
            if (diagram != null)
            {
                foreach (DiagramObject obj in diagram.DiagramObjects)
                {
                    Element element = repository.GetElementByID(obj.ElementID);
                    if (element.TaggedValues.Cast<TaggedValue>()
                        .Any(taggedValue => taggedValue.FQName.StartsWith("SGAM::")) && IsValidElementType(element))
                    {
                        var modelElement = new ModelElement(element)
                        {
                            ElementType = GetElementTypeFromStereotype(element.Stereotype)
                        };
                        // Each connector is seen from this element's side, so the id taken is
                        // always the opposite end.
                        foreach (IDualConnector connection in element.Connectors)
                        {
                            // For a connector with ClientID 5 and SupplierID 9, element 5 records
                            // 9 and element 9 records 5.
                            int connectedElementId = connection.SupplierID != element.ElementID ? connection.SupplierID : connection.ClientID;
                            // The owning element's id is skipped, so a connector to the parent
                            // does not show up as a link.
                            if (connectedElementId != element.ParentID)
                            {
                                modelElement.ConnectedToElements.Add(repository.GetElementByID(connectedElementId));
                            }
                        }
                        returnValue.Add(modelElement);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// With no package, every model and all nested packages are scanned. With a package, only
        /// its elements and their nested elements are scanned, not its sub-packages.
        /// </summary>
        public static List<ModelElement> ExtractElements(Repository repository, Package package = null)
        {
            var returnValue = new List<ModelElement>();
            if (package == null)
            {
                // repository.Models holds the top-level packages, so the walk starts at every
                // model root.
                TraversePackages(repository, ref returnValue, repository.Models);
            }
            else
            {
                TraverseElements(repository, ref returnValue, package.Elements, package);
            }
            return returnValue;
        }

        /// <summary>
        /// Depth-first walk: a package's own elements are collected before those of its
        /// sub-packages, all into the same list.
        /// </summary>
        private static void TraversePackages(Repository repository, ref List<ModelElement> modelElements, Collection packages)
        {
            foreach (Package package in packages)
            {
                TraverseElements(repository, ref modelElements, package.Elements, package);
                TraversePackages(repository, ref modelElements, package.Packages);
            }
        }

        /// <summary>
        /// Children are visited before the element that owns them, so nested elements come first in
        /// the list. Each is tagged with the package passed down, not the element's owner.
        /// </summary>
        private static void TraverseElements(Repository repository, ref List<ModelElement> modelElements, Collection elements, Package package)
        {
            foreach (Element element in elements)
            {
                TraverseElements(repository, ref modelElements, element.Elements, package);
                // Besides the SGAM tag and type filter, the GUID check keeps only the first record
                // of an element, which also stops repeats when the same element is reached twice.
                if (element.TaggedValues.Cast<TaggedValue>().Any(taggedValue => taggedValue.FQName.StartsWith("SGAM::"))
                    && IsValidElementType(element) && modelElements.All(elem => elem.Element.ElementGUID != element.ElementGUID))
                {
                    var modelElement = new ModelElement(element, package)
                    {
                        ElementType = GetElementTypeFromStereotype(element.Stereotype)
                    };

                    foreach (IDualConnector connection in element.Connectors)
                    {
                        int connectedElementId = connection.SupplierID != element.ElementID ? connection.SupplierID : connection.ClientID;
                        if (connectedElementId != element.ParentID)
                        {
                            modelElement.ConnectedToElements.Add(repository.GetElementByID(connectedElementId));
                        }
                    }
                    modelElements.Add(modelElement);
                }
            }
        }
        #endregion

        #region Util
        public static ElementTypes GetDefaultChildElementType(ElementTypes elementType)
        {
            ElementTypes returnValue;
            // TryGetValue leaves returnValue at its default on a miss, so the conditional picks
            // Component explicitly.
            return ElementToChildElementMap.TryGetValue(elementType, out returnValue) ? returnValue : ElementTypes.Component;
        }

        public static ElementTypes GetElementTypeFromStereotype(this string stereotype)
        {
            // Only the specific (last) stereotype of each entry is matched, as a whole name with or
            // without its profile, so "GSCAM::Use Case" and "Use Case" give UseCase. A stereotype
            // found in no entry, an empty one included, falls back to Component.
            return ElementToStereotypeMap.Where(kvp => kvp.Value.Last() == stereotype || kvp.Value.Last().EndsWith("::" + stereotype)).Select(kvp => kvp.Key)
                .DefaultIfEmpty(ElementTypes.Component).First();
        }

        /// <summary>
        /// Returns the second stereotype when an entry has two, else the only one. HighLevelUseCase
        /// gives "GSCAM::High Level Use Case", UseCase gives "GSCAM::Use Case", and an unmapped
        /// type gives "Node".
        /// </summary>
        public static string GetStereotypeFromElementType(this ElementTypes elementType)
        {
            string[] returnValue;
            if (ElementToStereotypeMap.TryGetValue(elementType, out returnValue))
            {
                return returnValue.Length > 1 ? returnValue[1] : returnValue[0];
            }
            return "Node";
        }

        /// <summary>
        /// Returns the first entry, used as the EA element type in AddNew. HighLevelUseCase gives
        /// "GSCAM::Use Case" and unmapped types give "Node".
        /// </summary>
        public static string GetGenericTypeFromElementType(ElementTypes elementType)
        {
            string[] returnValue;
            if (ElementToStereotypeMap.TryGetValue(elementType, out returnValue))
            {
                return returnValue[0];
            }
            return "Node";
        }

        public static string GetDiagramTypeFromMatrixType(string matrixType)
        {
            string returnValue;
            // "Problem Space Overview" gives the toolbox diagram type; any other name gives the
            // composite structure type.
            return MatrixToDiagramTypeMap.TryGetValue(matrixType, out returnValue) ? returnValue : "UML Structural::Composite Structure";
        }

        public static string GetDiagramTypeFromElementType(ElementTypes elementType)
        {
            string returnValue;
            return ElementToDiagramTypeMap.TryGetValue(elementType, out returnValue) ? returnValue : "UML Structural::Composite Structure";
        }

        /// <summary>
        /// HighLevelUseCase to PrimaryUseCase gives "invokes". HighLevelUseCase to Component finds
        /// the outer entry but no inner key, so it gives "trace". Component as the source has no
        /// outer entry and also gives "trace".
        /// </summary>
        public static string GetConnectionTypeFromElements(ElementTypes from, ElementTypes to)
        {
            string returnValue = string.Empty;
            Dictionary<ElementTypes, string> connectionTypes;
            if (ElementToElementConnectionTypeMap.TryGetValue(from, out connectionTypes))
            {
                // A failed inner lookup sets returnValue to null, which is why the result is
                // checked with IsNullOrEmpty rather than compared to the empty string.
                connectionTypes.TryGetValue(to, out returnValue);
            }
            return string.IsNullOrEmpty(returnValue) ? "trace" : returnValue;
        }

        /// <summary>
        /// Checks the element's Type, not its stereotype. Only the three names listed are accepted.
        /// </summary>
        private static bool IsValidElementType(Element element)
        {
            switch (element.Type)
            {
                case "GSCAM::Use Case":
                case "GSCAM::Actor":
                case "Node":
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region Transform
        /// <summary>
        /// Does nothing when the parent or model element is null. Each connected element whose
        /// type, in enum order, is not lower than the parent's is handled in one of two ways. If
        /// its type equals the model element's default child type, it becomes a TransformChildItem
        /// under transformParent. Otherwise, when addToTransformItems is set, it becomes a new
        /// top-level TransformItem.
        /// </summary>
        public static void AddTransformItems(ObservableCollection<TransformItem> transformItems, List<ModelElement> modelElements, TransformItem transformParent, ModelElement modelElement, bool addToTransformItems)
        {
            if (transformParent == null || modelElement == null)
            {
                return;
            }

            foreach (Element elem in modelElement.ConnectedToElements)
            {
                // The connected element's type comes from its stereotype, so an unmatched
                // stereotype counts as Component.
                ElementTypes childElementType = GetElementTypeFromStereotype(elem.Stereotype);
                // Relies on the numeric order of ElementTypes: lower-ranked neighbours are
                // ignored.
                if (childElementType >= transformParent.ElementType)
                {
                    // For a HighLevelUseCase model element, a connected UseCase matches its
                    // default child and is nested. A connected Component does not, so it can only
                    // become a new top-level item.
                    if (childElementType == GetDefaultChildElementType(modelElement.ElementType))
                    {
                        var childItem = new TransformChildItem(childElementType, elem.Name)
                        {
                            Parent = transformParent, Element = elem
                        };
                        transformParent.ChildItems.Add(childItem);
                    }
                    else if (addToTransformItems)
                    {
                        var transformChild = new TransformItem(elem, childElementType);
                        transformItems.Add(transformChild);
                        // The new item is expanded once with addToTransformItems false, so its
                        // neighbours can only become children and the recursion stops there. If no
                        // ModelElement has the same GUID, null is passed and the call returns at
                        // once.
                        AddTransformItems(transformItems, modelElements, transformChild, modelElements?.FirstOrDefault(me => me.Element.ElementGUID == elem.ElementGUID), false);
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one model and one transform item. The first item names the root package
        /// and serves as the root of the processing tree.
        /// </summary>
        public static void TransformModel(Repository repository, ObservableCollection<TransformItem> transformItems, string matrixType, bool chainChildUseCases)
        {
            if (repository.Models.Count < 1 || transformItems.Count == 0)
            {
                return;
            }

            // The root package is placed under the first model and reused when a package with that
            // name already exists.
            Package rootPackage = SelectOrCreatePackage(repository.Models.GetAt(0), $"{RootPackageName}_{transformItems[0].Name}");
            if (rootPackage == null)
            {
                return;
            }
            // Returns the "<ElementType>_<Name>" diagram name, or an empty string when the root
            // item has no element.
            string rootDiagramName = ProcessTransformItems(repository, transformItems, rootPackage, transformItems[0], chainChildUseCases);
            if (matrixType != "" && !string.IsNullOrEmpty(rootDiagramName))
            {
                // Looked up by the root diagram's name, so the matrix goes into that diagram if it
                // exists. Otherwise a new diagram of the matrix's type is created with that name.
                Diagram matrixDiagram = SelectOrCreateDiagram(rootPackage, rootDiagramName, true, GetDiagramTypeFromMatrixType(matrixType));
                MatrixLogic.CreateMatrixInDiagram(repository, matrixDiagram, matrixType);
            }
        }

        /// <summary>
        /// Recursive: each call connects its transformItems to rootItem, draws them on rootItem's
        /// diagram, then processes each item's children with that item as root. Nested calls pass
        /// chainChildUseCases false but keep the same chainScenario, so steps from any depth land
        /// in the top-level scenario.
        /// </summary>
        private static string ProcessTransformItems(Repository repository, IEnumerable<ITransformItem> transformItems, Package rootPackage,
            ITransformItem rootItem, bool chainChildUseCases, Scenario chainScenario = null)
        {
            if (transformItems == null || rootPackage == null || rootItem?.Element == null)
            {
                return string.Empty;
            }

            int rootElementId = rootItem.Element.ElementID;
            // A HighLevelUseCase item named "Billing" gives the diagram name
            // "HighLevelUseCase_Billing".
            string rootDiagramName = $"{rootItem.ElementType}_{rootItem.Name}";
            // The scenario is set up only in the outermost call, and only when the root element is
            // a use case.
            if (chainChildUseCases && chainScenario == null && rootItem.Element.Type == "GSCAM::Use Case")
            {
                chainScenario = SelectOrCreateScenario(rootItem.Element, "Basic Path", true);
                // Steps are deleted from the last index down so earlier indices stay valid while
                // deleting. An empty scenario starts at -1 and skips the loop.
                for (short i = (short)(chainScenario.Steps.Count - 1); i >= 0; i--)
                {
                    chainScenario.Steps.Delete(i);
                }
                chainScenario.Steps.Refresh();
                chainScenario.Update();
            }
            // Local to this call, so step positions are counted per call from 1.
            int stepIndex = 1;
            // When the item does not ask for a diagram and none exists, rootDiagram is null.
            // AddToDiagram and LayoutDiagram then do nothing.
            Diagram rootDiagram = SelectOrCreateDiagram(rootPackage, rootDiagramName, rootItem.ShouldCreateDiagram, GetDiagramTypeFromElementType(rootItem.ElementType));
            AddToDiagram(rootDiagram, rootItem.Element);

            foreach (ITransformItem transformItem in transformItems)
            {
                // Items with no EA element are created in the root package, using the generic type
                // from the stereotype map and then the specific stereotype.
                if (transformItem.Element == null)
                {
                    transformItem.Element = rootPackage.Elements.AddNew(transformItem.Name, GetGenericTypeFromElementType(transformItem.ElementType));
                    transformItem.Element.Stereotype = GetStereotypeFromElementType(transformItem.ElementType);
                    transformItem.Element.Update();
                    rootPackage.Elements.Refresh(); // this call is necessary to make connections possible
                    rootPackage.Update();
                }

                // The root item can appear in its own list and is never connected to itself.
                if (transformItem.Element.ElementID != rootElementId)
                {
                    // A connector in either direction, of any type, counts as an existing link, so
                    // no second connector is added.
                    bool isConnectionPresent = transformItem.Element.Connectors.Cast<Connector>().Any(connector => connector.ClientID == rootElementId || connector.SupplierID == rootElementId);
                    if (!isConnectionPresent)
                    {
                        // Association pairs become an Association with no stereotype. All others
                        // become a Dependency carrying the stereotype, e.g. HighLevelUseCase to
                        // PrimaryUseCase gives Dependency «invokes».
                        string connectionStereotype = GetConnectionTypeFromElements(rootItem.ElementType, transformItem.ElementType);
                        string connectionType = "Dependency";
                        if (connectionStereotype == "Association")
                        {
                            connectionType = "Association";
                            connectionStereotype = "";
                        }

                        Connector newConnection = transformItem.Element.Connectors.AddNew("", connectionType);
                        // Client is the root and supplier the item, so links point from root to
                        // item. The "invokes" check below depends on this direction.
                        newConnection.ClientID = rootElementId;
                        newConnection.SupplierID = transformItem.Element.ElementID;
                        newConnection.Stereotype = connectionStereotype;
                        newConnection.Update();
                        transformItem.Element.Connectors.Refresh();
                        transformItem.Element.Update();
                    }
                }
                if (chainScenario != null)
                {
                    // Only non-root use cases that the root invokes, through a connector it is
                    // client of, become steps. A connector just created above with the "invokes"
                    // stereotype qualifies.
                    if (transformItem.Element?.Type == "GSCAM::Use Case"
                        && transformItem.Element?.ElementID != rootElementId
                        && transformItem.Element.Connectors.Cast<Connector>()
                            .Any(connector => connector.Stereotype.ToLower() == "invokes" && connector.ClientID == rootElementId))
                    {
                        // The step text embeds the invoked element's name, and the Link holds its
                        // GUID.
                        ScenarioStep step = chainScenario.Steps.AddNew(" [Invokes:" + transformItem.Element.Name + "]", "0");
                        step.Link = transformItem.Element.ElementGUID;
                        step.Pos = stepIndex++;
                        step.Update();
                        chainScenario.Steps.Refresh();
                        chainScenario.Update();
                    }
                }

                AddToDiagram(rootDiagram, transformItem.Element);
                // Children are processed with this item as root, each on its own "<type>_<name>"
                // diagram.
                ProcessTransformItems(repository, transformItem.GetChildItems(), rootPackage, transformItem, false, chainScenario);
            }
            // True only in the outermost call, so the activity diagram is generated once, after
            // all nested steps are added.
            if (chainChildUseCases && chainScenario != null)
            {
                // The element is saved first so the scenario and its steps are stored before the
                // diagram is generated.
                rootItem.Element.Update();
                repository.GetProjectInterface().GenerateDiagramFromScenario(rootItem.Element.ElementGUID, EnumScenarioDiagramType.sdActivity, 1);
            }

            // Each call lays out its own root diagram, so nested diagrams are laid out before
            // their parent's.
            LayoutDiagram(repository, rootDiagram);
            return rootDiagramName;
        }

        #region KPI Transform
        /// <summary>
        /// Returns null when no KPI class with that name exists.
        /// </summary>
        public static Element CreateKPIEntryForElement(Repository repository, Element element, string kpiName)
        {
            var kpiElement = GetKPIClassElement(repository, kpiName);
            if (kpiElement == null) return null;
            Package package = repository.GetPackageByID(element.PackageID);
            // The entry is an Object instance of the KPI class, named after the KPI and linked
            // from the element, so KPILogic.ExtractElementKPIs finds it among the element's
            // connected elements.
            Element kpiEntry = ShallowAddElement(package.Elements, kpiElement, kpiName, "Object");
            // The Dependency is added to the element's connector collection with only the supplier
            // set, pointing at the new entry.
            Connector connector = element.Connectors.AddNew("", "Dependency");
            connector.SupplierID = kpiEntry.ElementID;
            connector.Update();
            element.Connectors.Refresh();
            return kpiEntry;
        }
        #endregion
        #endregion

        #region Util
        /// <summary>
        /// Finds a Class with stereotype SGAM_KPI and the given name through an SQL query over
        /// t_object. Single quotes are doubled for the SQL literal, so "Cost's" is sent as
        /// 'Cost''s'. The first returned row wins. Any failure, including a null name or bad XML,
        /// gives null.
        /// </summary>
        public static Element GetKPIClassElement(Repository repository, string kpiName)
        {
            try
            {
                return XDocument.Parse(repository.SQLQuery("Select Object_ID from t_object where Name = '" + kpiName.Replace("'", "''")
                    + "' and Object_Type = 'Class' and Stereotype = 'SGAM_KPI'")).Root
                    .Descendants("Row")
                    .Select(row => new { elemId = row.Element("Object_ID").Value })
                    .Select(row => int.Parse(row.elemId))
                    .Select(elemId => repository.GetElementByID(elemId)).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the first child package with exactly that name, otherwise adds one. The Update
        /// call saves a newly added package.
        /// </summary>
        public static Package SelectOrCreatePackage(Package root, string packageName)
        {
            Package package = root.Packages.Cast<Package>().FirstOrDefault(p => p.Name == packageName) ??
                root.Packages.AddNew(packageName, "Nothing");
            package?.Update();
            return package;
        }

        /// <summary>
        /// Returns an existing diagram with that name, a new one of diagramType when
        /// createIfNotExists is set, or null. The package is refreshed and saved in every case.
        /// </summary>
        public static Diagram SelectOrCreateDiagram(Package root, string diagramName, bool createIfNotExists, string diagramType)
        {
            Diagram diagram = root.Diagrams.Cast<Diagram>().FirstOrDefault(p => p.Name == diagramName) ??
                              (createIfNotExists ? root.Diagrams.AddNew(diagramName, diagramType) : null);
            diagram?.Update();
            root.Diagrams.Refresh();
            root.Update();
            return diagram;
        }

        /// <summary>
        /// Matches on the scenario's Type, not its name. A new scenario uses scenarioType as both
        /// name and type.
        /// </summary>
        public static Scenario SelectOrCreateScenario(Element element, string scenarioType, bool createIfNotExists)
        {
            Scenario scenario = element.Scenarios.Cast<Scenario>().FirstOrDefault(p => p.Type == scenarioType) ??
                              (createIfNotExists ? element.Scenarios.AddNew(scenarioType, scenarioType) : null);
            scenario?.Update();
            element.Scenarios.Refresh();
            element.Update();
            return scenario;
        }

        /// <summary>
        /// The diagram is closed before layout so the layout applies to the stored diagram. The
        /// layout uses fixed options.
        /// </summary>
        public static void LayoutDiagram(Repository repository, Diagram diagram)
        {
            if (diagram == null)
            {
                return;
            }
            repository.CloseDiagram(diagram.DiagramID);
            repository.GetProjectInterface().LayoutDiagramEx(diagram.DiagramGUID, 0, 4, 20, 20, false);
        }

        /// <summary>
        /// Does nothing for a null diagram or element, or when the element already appears on the
        /// diagram, so repeated calls add it once.
        /// </summary>
        public static void AddToDiagram(Diagram destDiagram, Element element)
        {
            if (destDiagram == null || element == null || destDiagram.DiagramObjects.Cast<DiagramObject>().Any(diagObject => diagObject.ElementID == element.ElementID))
            {
                return;
            }

            DiagramObject diagramObject = destDiagram.DiagramObjects.AddNew("", "");
            // Setting ElementID is what ties the new diagram object to the element.
            diagramObject.ElementID = element.ElementID;
            diagramObject.Update();
            destDiagram.DiagramObjects.Refresh();
            destDiagram.Update();
        }

        /// <summary>
        /// Reads the classifier column straight from t_object. A value of 0 means no classifier and
        /// leads to null, as does any query or parse failure.
        /// </summary>
        public static Element GetClassifierElement(Repository repository, Element element)
        {
            try
            {
                foreach (var objectClassifier in XDocument.Parse(repository.SQLQuery($"Select classifier from t_object where object_id = {element.ElementID}")).Root
                    .Descendants("Row")
                    .Select(row => new { Classifier = row.Element("classifier").Value }))
                {
                    int classifierId = int.Parse(objectClassifier.Classifier);

                    if (classifierId != 0)
                    {
                        return repository.GetElementByID(classifierId);
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the RunState text from t_object and returns the Value of the first VAR entry whose
        /// Variable equals property, compared case-insensitively.
        /// </summary>
        public static string GetObjectRunstate(Repository repository, Element element, string property)
        {
            try
            {
                foreach (var objectRunstate in XDocument.Parse(repository.SQLQuery(
                    $"Select RunState from t_object where object_id = {element.ElementID}")).Root
                    .Descendants("Row")
                    .Select(row => new { RunState = row.Element("RunState").Value }))
                {
                    string runState = objectRunstate.RunState;
                    // The (?i)…(?-i) pair makes only the variable name case-insensitive. The value
                    // runs up to the next semicolon. For "@VAR;Variable=Speed;Value=10;" and
                    // property "speed", the result is "10".
                    var varMatch = new Regex(".VAR;Variable=(?i)" + property + "(?-i);Value=(?<value>[^;]*)");
                    Match matchValue = varMatch.Match(runState);
                    if (matchValue.Success)
                    {
                        return matchValue.Groups["value"].Value;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Needs an open diagram and its package. Each element selected in the project tree is
        /// either instantiated into that package or linked in place. The diagram is closed while
        /// changes are made and reopened afterwards. Errors are logged, not thrown.
        /// </summary>
        public static void InsertSelectedElement(Logger Logger, Repository repository, bool createInstance, bool insertPorts,
            bool createLinks = true, bool addLinksToDiagram = false, bool createRQInstances = false, bool addRQLinksToDiagram = false, string newName = "")
        {
            try
            {
                Diagram diagram = repository.GetCurrentDiagram();
                if (diagram == null) return;

                Package package = repository.GetPackageByID(diagram.PackageID);
                if (package == null) return;

                foreach (Element element in repository.GetTreeSelectedElements())
                {
                    repository.CloseDiagram(diagram.DiagramID);
                    if (createInstance)
                    {
                        InstantiateElement(Logger, repository, package, element, newName, insertPorts, createLinks, diagram, addLinksToDiagram, createRQInstances, addRQLinksToDiagram);
                    }
                    else
                    {
                        LinkElement(Logger, repository, element, insertPorts, createLinks, diagram, addLinksToDiagram);
                    }
                    if (addLinksToDiagram)
                    {
                        // Layout only runs when links were drawn. LayoutDiagram closes the diagram
                        // again before OpenDiagram reopens it.
                        LayoutDiagram(repository, diagram);
                    }
                    repository.OpenDiagram(diagram.DiagramID);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("!! Exception @InsertSelectedElement: " + ex.Message + " !!", true);
            }
        }

        /// <summary>
        /// Returns the supplier ends of Generalization connectors where the element is the client,
        /// looked up through the shared cache.
        /// </summary>
        private static List<Element> GetSpecializedElements(Repository repository, Element element)
        {
            var returnValue = new List<Element>();
            foreach (Connector connection in element.Connectors)
            {
                if (connection.Type == "Generalization" && connection.ClientID == element.ElementID)
                {
                    returnValue.Add(GetElementById(repository, connection.SupplierID));
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Walks Generalization suppliers recursively and appends ports, meaning embedded elements,
        /// farthest ancestors first. For C under B under A, a call on C with addOwnPorts adds A's,
        /// then B's, then C's.
        /// </summary>
        private static void FindInheritedPorts(Repository repository, List<Element> inheritedPorts, Element originalElement, bool addOwnPorts = false)
        {
            var ownPorts = new List<Element>();
            if (addOwnPorts)
            {
                // Own ports are gathered before the recursion but appended after it, which
                // produces the ancestor-first order.
                ownPorts.AddRange(originalElement.EmbeddedElements.Cast<Element>().ToList());
            }
            List<Element> specializedElements = GetSpecializedElements(repository, originalElement);
            foreach (Element parentElement in specializedElements)
            {
                FindInheritedPorts(repository, inheritedPorts, parentElement, true);
            }
            inheritedPorts.AddRange(ownPorts);
        }

        /// <summary>
        /// A port counts as already present when type, subtype, stereotypes and property type all
        /// match. The name is not compared.
        /// </summary>
        private static Element CheckForDuplicatePortInElement(Element port, Element element)
        {
            return element.EmbeddedElements.Cast<Element>()
                .FirstOrDefault(embeddedElement => port.Type == embeddedElement.Type
                                                   && port.Subtype == embeddedElement.Subtype
                                                   && port.StereotypeEx == embeddedElement.StereotypeEx
                                                   && port.PropertyType == embeddedElement.PropertyType);
        }

        /// <summary>
        /// Collects requirements at the supplier end of any of the element's connectors. For
        /// connectors of connectorType where the element is client, it recurses into the supplier's
        /// generalization parents using "Generalization" as the type. New requirements are appended
        /// once each, by GUID.
        /// </summary>
        private static void ExtractRequirementsFromConnections(Repository repository, List<Element> requirementElements, Element element, string connectorType = "Realisation")
        {
            var reqElements = new List<Element>();
            foreach (Connector connection in element.Connectors)
            {
                // When the element itself is the supplier, this returns the element itself, which
                // is never a Requirement unless the element is one.
                Element connectedToElement = GetElementById(repository, connection.SupplierID);
                if (connectedToElement.Type == "Requirement")
                {
                    reqElements.Add(connectedToElement);
                }
                else if (connection.Type == connectorType && connection.ClientID == element.ElementID)
                {
                    List<Element> specializedElements = GetSpecializedElements(repository, connectedToElement);
                    foreach (Element parentElement in specializedElements)
                    {
                        ExtractRequirementsFromConnections(repository, requirementElements, parentElement, "Generalization");
                    }
                }
            }
            // Deduplication runs against the shared list, so requirements reached through several
            // ports appear once.
            foreach (Element req in reqElements.Where(req => requirementElements.All(re => re.ElementGUID != req.ElementGUID)))
            {
                requirementElements.Add(req);
            }
        }

        /// <summary>
        /// The cache is static and keeps the first object read for each id until ClearElementCache
        /// is called. InstantiateElement and LinkElement clear it when they end.
        /// </summary>
        public static Element GetElementById(Repository repository, int elementId)
        {
            // Created lazily, since ClearElementCache sets the field back to null.
            if (_elementCache == null)
            {
                _elementCache = new Dictionary<int, Element>();
            }
            Element returnValue;
            if (_elementCache.TryGetValue(elementId, out returnValue))
            {
                return returnValue;
            }
            // The repository result is stored as returned, and later lookups for the id reuse it.
            returnValue = repository.GetElementByID(elementId);
            _elementCache.Add(elementId, returnValue);
            return returnValue;
        }

        /// <summary>
        /// Resets the cache so the next lookup reads fresh objects from the repository.
        /// </summary>
        public static void ClearElementCache()
        {
            _elementCache?.Clear();
            _elementCache = null;
        }

        /// <summary>
        /// Creates an element in coll that is typed by source through ClassifierID and copies its
        /// stereotypes, subtype, property type, generalisation type and notes. Empty name or type
        /// fall back to the source's. Connectors and children are not copied.
        /// </summary>
        private static Element ShallowAddElement(Collection coll, Element source, string name = "", string type = "")
        {
            Element element = coll.AddNew(String.IsNullOrEmpty(name) ? source.Name : name, String.IsNullOrEmpty(type) ? source.Type : type);
            element.StereotypeEx = source.StereotypeEx;
            element.ClassifierID = source.ElementID;
            element.Subtype = source.Subtype;
            element.PropertyType = source.PropertyType;
            element.Gentype = source.Gentype;
            element.Notes = source.Notes;
            element.Update();
            coll.Refresh();
            return element;
        }

        /// <summary>
        /// Copies a connector's supplier and stereotypes but uses clientId as the client, so a link
        /// from 12 to 30 copied with clientId 55 becomes 55 to 30.
        /// </summary>
        private static Connector ShallowAddConnector(Collection coll, Connector source, int clientId, string name = "", string type = "")
        {
            Connector connector = coll.AddNew(String.IsNullOrEmpty(name) ? source.Name : name, String.IsNullOrEmpty(type) ? source.Type : type);
            connector.SupplierID = source.SupplierID;
            connector.ClientID = clientId;
            connector.StereotypeEx = source.StereotypeEx;
            connector.Update();
            coll.Refresh();
            return connector;
        }

        /// <summary>
        /// Shared by every caller of GetElementById until ClearElementCache runs.
        /// </summary>
        private static Dictionary<int, EA.Element> _elementCache = null;

        /// <summary>
        /// Creates an instance of originalElement in the package. With insertPorts it copies
        /// inherited and own ports into the instance and, when createLinks is set, the ports'
        /// connectors. With createRQInstances it also creates requirement instances. Finally it
        /// draws the instance on the diagram.
        /// </summary>
        private static void InstantiateElement(Logger Logger, Repository repository, Package package, Element originalElement, String newName, bool insertPorts,
            bool createLinks, Diagram diagram = null, bool addLinksToDiagram = false, bool createRQInstances = false, bool addRQLinksToDiagram = false)
        {
            try
            {
                Logger.AppendToLog("\r\n<<< InstantiateElement - Start");
                if (package == null || originalElement == null)
                {
                    return;
                }

                Element newElement = ShallowAddElement(package.Elements, originalElement, newName);
                package.Update();

                Logger.AppendToLog("Added new Element");

                if (insertPorts)
                {
                    var inheritedPorts = new List<Element>();
                    FindInheritedPorts(repository, inheritedPorts, originalElement, true);
                    var requirementElements = new List<Element>();
                    Logger.AppendToLog($"<< Before iterating {inheritedPorts.Count} Inherited Ports");

                    foreach (Element embeddedElement in inheritedPorts)
                    {
                        // Each port copy is nested under the new instance and typed by the
                        // original port.
                        Element inheritedPort = ShallowAddElement(newElement.Elements, embeddedElement);
                        newElement.Update();
                        
                        if (diagram != null)
                        {
                            AddToDiagram(diagram, inheritedPort);
                        }

                        // Requirements are gathered from the original port's connections, not the
                        // copy's.
                        ExtractRequirementsFromConnections(repository, requirementElements, embeddedElement);

                        if (createLinks)
                        {
                            Logger.AppendToLog($"<< Before iterating {embeddedElement.Connectors.Count} Port Connections");
                            foreach (Connector connection in embeddedElement.Connectors)
                            {
                                Logger.AppendToLog($"<< Before creating new connection from ElemId: {connection.SupplierID} to ElemId: {inheritedPort.ElementID}");
                                // The copied connector starts at the new port and keeps the
                                // original supplier.
                                ShallowAddConnector(inheritedPort.Connectors, connection, inheritedPort.ElementID);
                                inheritedPort.Update();
                                if (addLinksToDiagram)
                                {
                                    Element connectedToElement = GetElementById(repository, connection.SupplierID);
                                    // Only Interface suppliers are drawn. Other suppliers skip the
                                    // rest of this iteration.
                                    if (connectedToElement.Type != "Interface") continue;
                                    if (diagram != null)
                                    {
                                        AddToDiagram(diagram, connectedToElement);
                                    }
                                    List<Element> specializedElements = GetSpecializedElements(repository, connectedToElement);
                                    foreach (Element parentElement in specializedElements.Where(parentElement => parentElement.Type == "Interface"))
                                    {
                                        // AddToDiagram ignores a null diagram, so this needs no
                                        // check of its own.
                                        AddToDiagram(diagram, parentElement);
                                    }
                                }
                            }
                        }
                    }

                    if (createRQInstances)
                    {
                        Logger.AppendToLog($"<< Before instantiating {requirementElements.Count} Requirements");
                        foreach (Element requirement in requirementElements)
                        {
                            // Each requirement instance is nested under the new element. It gets a
                            // Realisation from the new element and a Dependency back to the
                            // original requirement.
                            Element reqElement = ShallowAddElement(newElement.Elements, requirement, requirement.Name);
                            newElement.Update();
                            Connector connector = newElement.Connectors.AddNew("", "Realisation");
                            connector.ClientID = newElement.ElementID;
                            connector.SupplierID = reqElement.ElementID;
                            connector.Update();
                            newElement.Connectors.Refresh();
                            newElement.Update();
                            if (addRQLinksToDiagram && diagram != null)
                            {
                                AddToDiagram(diagram, reqElement);
                            }
                            connector = reqElement.Connectors.AddNew("", "Dependency");
                            connector.ClientID = reqElement.ElementID;
                            connector.SupplierID = requirement.ElementID;
                            connector.Update();
                            reqElement.Connectors.Refresh();
                            reqElement.Update();
                        }
                    }
                }

                Logger.AppendToLog("<< Before adding Element to Diagram");

                if (diagram != null)
                {
                    AddToDiagram(diagram, newElement);
                }

                Logger.AppendToLog(">> After adding Element to Diagram");
                Logger.AppendToLog("\r\n>>> InstantiateElement - End");
            }
            catch (Exception ex)
            {
                Logger.AppendToLog("!! Exception @InsertElement: " + ex.Message + " !!");
            }

            // Placed after the catch so the cache is cleared and the log flushed even after an
            // exception.
            ClearElementCache();
            Logger.FlushLog();
        }

        /// <summary>
        /// Works on the selected element itself. For each inherited port it reuses a matching
        /// embedded port or adds a copy. Connectors are copied only for newly added ports when
        /// createLinks is set. With addLinksToDiagram, Interface suppliers and their Interface
        /// parents are drawn.
        /// </summary>
        private static void LinkElement(Logger Logger, Repository repository, Element originalElement, bool insertPorts, bool createLinks, Diagram diagram, bool addLinksToDiagram)
        {
            try
            {
                if (originalElement == null || diagram == null)
                {
                    return;
                }

                if (insertPorts)
                {
                    var inheritedPorts = new List<Element>();
                    FindInheritedPorts(repository, inheritedPorts, originalElement, true);
                    foreach (Element embeddedElement in inheritedPorts)
                    {
                        bool isNewElement = false;
                        // Matching uses CheckForDuplicatePortInElement, so a port already on the
                        // element is reused rather than copied again.
                        Element duplicatePort = CheckForDuplicatePortInElement(embeddedElement, originalElement);
                        if (duplicatePort == null)
                        {
                            duplicatePort = ShallowAddElement(originalElement.EmbeddedElements, embeddedElement, embeddedElement.Name);
                            originalElement.Update();
                            isNewElement = true;
                        }
                        AddToDiagram(diagram, duplicatePort);
                        foreach (Connector connection in embeddedElement.Connectors)
                        {
                            // Existing ports keep their connectors as they are. Only freshly added
                            // ports get copies.
                            if (isNewElement & createLinks)
                            {
                                ShallowAddConnector(duplicatePort.Connectors, connection, duplicatePort.ElementID);
                                duplicatePort.Update();
                            }

                            if (addLinksToDiagram)
                            {
                                Element connectedToElement = GetElementById(repository, connection.SupplierID);
                                if (connectedToElement.Type != "Interface") continue;
                                AddToDiagram(diagram, connectedToElement);

                                List<Element> specializedElements = GetSpecializedElements(repository, connectedToElement);
                                foreach (Element parentElement in specializedElements.Where(parentElement => parentElement.Type == "Interface"))
                                {
                                    AddToDiagram(diagram, parentElement);
                                }
                            }
                        }
                    }
                }

                // The element is added last, after its ports, and is skipped if it is already on
                // the diagram.
                AddToDiagram(diagram, originalElement);
            }
            catch (Exception ex)
            {
                Logger.Error("!! Exception @LinkElement: " + ex.Message + " !!", true);
            }
            // Runs after the catch as well, so cached elements never outlive one link operation.
            ClearElementCache();
        }
        #endregion
    }
}
