/*
 * Builds small models in a fresh in-memory Repository through the helpers Add, Connect and
 * AddDiagram, then checks what ModelElementLogic and KPILogic read from them or write into them.
 * Every test starts from one root package, with ModelElementLogic's static element cache cleared
 * first. The tests cover which elements are extracted and with which connections, how transform
 * items nest, what TransformModel creates in packages, diagrams, connectors and scenarios, how
 * ports and requirements are copied for a selected element, KPI entries, runstate variables and
 * the type maps.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EA;
using GSCAMToolbox.Logic;
using GSCAMToolbox.Model;
using Toolbox.Core.Helpers;
using Xunit;

namespace GSCAMToolbox.Tests
{
    /// <summary>
    /// ModelElementLogic and KPILogic on a repository built with the EA stand-in.
    /// </summary>
    public class ModelElementLogicTests
    {
        private readonly Repository _repository = new Repository();
        private readonly Package _model;

        public ModelElementLogicTests()
        {
            // The element cache is static and outlives a repository.
            ModelElementLogic.ClearElementCache();
            _model = _repository.Models.AddNew("Model", "Package");
        }

        /// <summary>
        /// Stereotype is set after AddNew, which only takes name and type; tagged adds the
        /// SGAM::Domain tagged value, without which the first test shows an element is not
        /// extracted.
        /// </summary>
        private static Element Add(Collection elements, string name, string type, string stereotype = "", bool tagged = false)
        {
            Element element = elements.AddNew(name, type);
            element.Stereotype = stereotype;
            if (tagged)
            {
                element.TaggedValues.AddNew("SGAM::Domain", "Grid");
            }
            return element;
        }

        /// <summary>
        /// The repository's AddNew already sets ClientID to the client, so only the supplier is
        /// filled in here.
        /// </summary>
        private static Connector Connect(Element client, Element supplier, string type)
        {
            Connector connector = client.Connectors.AddNew("", type);
            connector.SupplierID = supplier.ElementID;
            return connector;
        }

        /// <summary>
        /// Every helper diagram is named D and of type Logical; elements go on in the order given,
        /// through the logic under test rather than the repository.
        /// </summary>
        private static Diagram AddDiagram(Package package, params Element[] elements)
        {
            Diagram diagram = package.Diagrams.AddNew("D", "Logical");
            foreach (Element element in elements)
            {
                ModelElementLogic.AddToDiagram(diagram, element);
            }
            return diagram;
        }

        private static IEnumerable<string> Names(IEnumerable<Element> elements)
        {
            return elements.Select(element => element.Name);
        }

        [Fact]
        public void ExtractElementsTakesTaggedElementsOfValidTypesWithTheirConnections()
        {
            Element login = Add(_model.Elements, "Login", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            Element check = Add(login.Elements, "Check", "GSCAM::Use Case", "GSCAM::Use Case", true);
            // Untagged lacks the tagged value and Class, though tagged, has a type the extraction
            // rejects; neither appears in the result below.
            Element untagged = Add(_model.Elements, "Untagged", "Node");
            Element invalidType = Add(_model.Elements, "Class", "Class", "", true);
            Element operatorActor = Add(_model.Elements, "Operator", "GSCAM::Actor", "GSCAM::Actor", true);
            Package sub = _model.Packages.AddNew("Sub", "Package");
            Element meter = Add(sub.Elements, "Meter", "Node", "Node", true);
            Connect(login, operatorActor, "Association");
            Connect(check, login, "Dependency");
            Connect(meter, untagged, "Dependency");

            List<ModelElement> all = ModelElementLogic.ExtractElements(_repository);
            // Check comes first although it was added second, and the GSCAM::Actor element
            // Operator is read as a Component.
            Assert.Equal(new[] { "Check", "Login", "Operator", "Meter" }, all.Select(me => me.Name));
            Assert.Equal(ElementTypes.HighLevelUseCase, all[1].ElementType);
            Assert.Equal(ElementTypes.Component, all[2].ElementType);
            // Login lists Operator, which its own connector reaches, and Check, whose dependency
            // ends at Login, while Check itself lists nothing.
            Assert.Empty(all[0].ConnectedToElements);
            Assert.Equal(new[] { "Operator", "Check" }, Names(all[1].ConnectedToElements));
            Assert.Same(_model, all[1].Package);

            // Extracting from Sub gives only Meter, and its connection to Untagged is listed
            // although Untagged is never extracted itself.
            ModelElement inSub = Assert.Single(ModelElementLogic.ExtractElements(_repository, sub));
            Assert.Same(sub, inSub.Package);
            Assert.Equal(new[] { "Untagged" }, Names(inSub.ConnectedToElements));

            Diagram diagram = AddDiagram(_model, login, untagged, invalidType);
            // Diagram extraction reads the repository's current diagram, so nothing comes back
            // before it is opened; once open, only Login passes the same filter, listed without a
            // package but with the same connections.
            Assert.Empty(ModelElementLogic.ExtractElementsFromDiagram(_repository));
            _repository.OpenDiagram(diagram.DiagramID);
            ModelElement onDiagram = Assert.Single(ModelElementLogic.ExtractElementsFromDiagram(_repository));
            Assert.Equal("Login", onDiagram.Name);
            Assert.Null(onDiagram.Package);
            Assert.Equal(new[] { "Operator", "Check" }, Names(onDiagram.ConnectedToElements));
        }

        [Fact]
        public void AddTransformItemsNestsChildrenAndPromotesOneLevelDeep()
        {
            Element login = Add(_model.Elements, "Login", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            Element pay = Add(_model.Elements, "Pay", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            Element refund = Add(_model.Elements, "Refund", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            Element meter = Add(_model.Elements, "Meter", "Node", "Node", true);
            Element sensor = Add(_model.Elements, "Sensor", "Node", "Node", true);
            Element check = Add(_model.Elements, "Check", "GSCAM::Use Case", "GSCAM::Use Case", true);
            Connect(login, pay, "Dependency");
            Connect(login, check, "Dependency");
            Connect(login, meter, "Dependency");
            Connect(pay, refund, "Dependency");
            Connect(meter, sensor, "Dependency");
            List<ModelElement> modelElements = ModelElementLogic.ExtractElements(_repository);
            var loginItem = new TransformItem(login, ElementTypes.HighLevelUseCase);
            var transformItems = new ObservableCollection<TransformItem> { loginItem };

            // Login's connections are Pay, Check and Meter: Check nests under Login, while Pay and
            // Meter become top-level items after it. Meter's link to Sensor becomes Meter's child,
            // but Pay's link to Refund adds nothing, so only one level is followed.
            ModelElementLogic.AddTransformItems(transformItems, modelElements, loginItem, modelElements[0], true);

            Assert.Equal(new[] { "Login", "Pay", "Meter" }, transformItems.Select(item => item.Name));
            Assert.Equal("Check", Assert.Single(loginItem.ChildItems).Name);
            Assert.Empty(transformItems[1].ChildItems);
            TransformChildItem child = Assert.Single(transformItems[2].ChildItems);
            Assert.Equal("Sensor", child.Name);
            Assert.Same(sensor, child.Element);
            Assert.Same(transformItems[2], child.Parent);

            // A second pass with no parent adds nothing, so items already present are not
            // repeated.
            ModelElementLogic.AddTransformItems(transformItems, modelElements, null, modelElements[0], true);
            Assert.Equal(3, transformItems.Count);
        }

        [Fact]
        public void TransformModelBuildsPackageDiagramsConnectorsAndTheChainedScenario()
        {
            Element login = Add(_model.Elements, "Login", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            var loginItem = new TransformItem(login, ElementTypes.HighLevelUseCase);
            loginItem.ChildItems.Add(new TransformChildItem(ElementTypes.HighLevelUseCase, "Check") { Parent = loginItem });
            loginItem.ChildItems.Add(new TransformChildItem(ElementTypes.LogicalActor, "Operator") { Parent = loginItem });
            var transformItems = new ObservableCollection<TransformItem> { loginItem, new TransformItem(ElementTypes.Component, "Meter") };

            // Run twice so the asserts show a repeat run reusing what the first made: one root
            // package, three elements, one scenario step.
            ModelElementLogic.TransformModel(_repository, transformItems, "Problem Space Overview", true);
            ModelElementLogic.TransformModel(_repository, transformItems, "Problem Space Overview", true);

            Package rootPackage = Assert.Single(_model.Packages.Cast<Package>());
            // The package is named after the first item, with Transformations_ in front.
            Assert.Equal("Transformations_Login", rootPackage.Name);
            Element check = loginItem.ChildItems[0].Element;
            Element operatorActor = loginItem.ChildItems[1].Element;
            Element meter = transformItems[1].Element;
            Assert.Equal(new[] { "Check", "Operator", "Meter" }, Names(rootPackage.Elements.Cast<Element>()));
            // A new element gets the generic type of its element type with the specific type as
            // stereotype; a LogicalActor becomes a Node.
            Assert.Equal("GSCAM::Use Case", check.Type);
            Assert.Equal("GSCAM::High Level Use Case", check.Stereotype);
            Assert.Equal("Node", operatorActor.Type);

            var diagrams = rootPackage.Diagrams.Cast<Diagram>().ToList();
            Assert.Equal(new[] { "HighLevelUseCase_Login", "Component_Meter" }, diagrams.Select(diagram => diagram.Name));
            // The first diagram's type is the Use Case Overview one even though Problem Space
            // Overview was the matrix type passed in.
            Assert.Equal("GSCAM Toolbox::Use Case Overview", diagrams[0].MetaType);
            var objects = diagrams[0].DiagramObjects.Cast<DiagramObject>().ToList();
            Assert.Equal(new[] { login.ElementID, check.ElementID, operatorActor.ElementID, meter.ElementID }, objects.Select(o => o.ElementID));
            // The matrix: one column per stereotype, its elements stacked down the column.
            Assert.Equal(new[] { 0, 0, 150, 150 }, objects.Select(o => o.left));
            Assert.Equal(new[] { 0, 100, 0, 100 }, objects.Select(o => o.top));

            var connectors = login.Connectors.Cast<Connector>().ToList();
            // Login starts all three: an invokes Dependency to Check, a plain Association with no
            // stereotype to Operator, and a trace Dependency to Meter.
            Assert.Equal(new[] { "Dependency/invokes", "Association/", "Dependency/trace" }, connectors.Select(c => c.Type + "/" + c.Stereotype));
            Assert.All(connectors, connector => Assert.Equal(login.ElementID, connector.ClientID));

            Scenario basicPath = Assert.Single(login.Scenarios.Cast<Scenario>());
            ScenarioStep step = Assert.Single(basicPath.Steps.Cast<ScenarioStep>());
            // The step name begins with a space and links to Check by GUID; the Basic Path
            // activity diagram lands in Login's package with one action of the same name.
            Assert.Equal(" [Invokes:Check]", step.Name);
            Assert.Equal(1, step.Pos);
            Assert.Equal(check.ElementGUID, step.Link);
            Diagram activity = Assert.Single(_model.Diagrams.Cast<Diagram>());
            Assert.Equal("Basic Path", activity.Name);
            DiagramObject action = Assert.Single(activity.DiagramObjects.Cast<DiagramObject>());
            Assert.Equal(" [Invokes:Check]", _repository.GetElementByID(action.ElementID).Name);
        }

        [Fact]
        public void TransformModelWithoutMatrixOrChainLaysTheRootDiagramOutInARow()
        {
            Element login = Add(_model.Elements, "Login", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);
            var loginItem = new TransformItem(login, ElementTypes.HighLevelUseCase);
            loginItem.ChildItems.Add(new TransformChildItem(ElementTypes.HighLevelUseCase, "Check") { Parent = loginItem });

            // An empty item list creates no package at all.
            ModelElementLogic.TransformModel(_repository, new ObservableCollection<TransformItem>(), "", false);
            Assert.Empty(_model.Packages);
            ModelElementLogic.TransformModel(_repository, new ObservableCollection<TransformItem> { loginItem }, "", false);

            Package rootPackage = _model.Packages.GetAt(0);
            Diagram diagram = Assert.Single(rootPackage.Diagrams.Cast<Diagram>());
            // Without a matrix type the two objects sit in one row, 120 apart; with chaining off,
            // no scenario and no activity diagram appear.
            Assert.Equal(new[] { 0, 120 }, diagram.DiagramObjects.Cast<DiagramObject>().Select(o => o.left));
            Assert.Empty(login.Scenarios);
            Assert.Empty(_model.Diagrams);
        }

        /// <summary>
        /// Device specializes Base; Base's port P1, typed by IData, links to IData and to the
        /// requirement R1; Device has its own port P2. Device is selected and diagram D is open.
        /// </summary>
        private Diagram BuildPortModel(out Element device, out Element p1, out Element iData, out Element r1)
        {
            iData = Add(_model.Elements, "IData", "Interface");
            r1 = Add(_model.Elements, "R1", "Requirement");
            Element baseClass = Add(_model.Elements, "Base", "Class");
            p1 = Add(baseClass.Elements, "P1", "Port");
            p1.PropertyType = iData.ElementID;
            Connect(p1, iData, "Usage");
            Connect(p1, r1, "Realisation");
            device = Add(_model.Elements, "Device", "Class");
            Add(device.Elements, "P2", "Port");
            Connect(device, baseClass, "Generalization");
            Diagram diagram = AddDiagram(_model);
            _repository.OpenDiagram(diagram.DiagramID);
            _repository.ShowInProjectView(device);
            return diagram;
        }

        [Fact]
        public void InsertSelectedElementAsInstanceCopiesInheritedPortsLinksAndRequirements()
        {
            Diagram diagram = BuildPortModel(out Element device, out Element p1, out Element iData, out Element r1);

            // Device1 is added last to the model and classified by Device. Its children are P1,
            // inherited from Base through the Generalization, then Device's own P2, then a copy of
            // R1. The P1 copy is classified by the original P1 and keeps its links to IData and
            // R1; the instance realises the R1 copy, which in turn depends on the original R1.
            ModelElementLogic.InsertSelectedElement(new Logger(), _repository, true, true, true, true, true, true, "Device1");

            Element instance = _model.Elements.Cast<Element>().Last();
            Assert.Equal("Device1", instance.Name);
            Assert.Equal(device.ElementID, instance.ClassifierID);
            var children = instance.Elements.Cast<Element>().ToList();
            Assert.Equal(new[] { "P1", "P2", "R1" }, Names(children));
            Assert.Equal(new[] { p1.ElementID }, children.Take(1).Select(port => port.ClassifierID));
            Assert.Equal(new[] { iData.ElementID, r1.ElementID },
                children[0].Connectors.Cast<Connector>().Where(c => c.ClientID == children[0].ElementID).Select(c => c.SupplierID));
            Connector realisation = instance.Connectors.Cast<Connector>().Single();
            Assert.Equal(new[] { "Realisation", children[2].ElementID.ToString() }, new[] { realisation.Type, realisation.SupplierID.ToString() });
            Connector dependency = children[2].Connectors.Cast<Connector>().Single(c => c.Type == "Dependency");
            Assert.Equal(r1.ElementID, dependency.SupplierID);

            var onDiagram = diagram.DiagramObjects.Cast<DiagramObject>().Select(o => o.ElementID).ToList();
            // Diagram order: the P1 copy, IData, the P2 copy, the R1 copy and the instance last; D
            // stays the current diagram.
            Assert.Equal(new[] { children[0].ElementID, iData.ElementID, children[1].ElementID, children[2].ElementID, instance.ElementID }, onDiagram);
            Assert.Same(diagram, _repository.GetCurrentDiagram());
        }

        [Fact]
        public void InsertSelectedElementAsLinkAddsOnlyMissingInheritedPortsToTheElement()
        {
            Diagram diagram = BuildPortModel(out Element device, out Element p1, out Element iData, out Element r1);

            // Run twice: the second pass finds P1 already on Device and adds nothing.
            ModelElementLogic.InsertSelectedElement(new Logger(), _repository, false, true);
            ModelElementLogic.InsertSelectedElement(new Logger(), _repository, false, true);

            var ports = device.EmbeddedElements.Cast<Element>().ToList();
            // P1's copy goes after Device's own P2 and keeps both links; the model still has only
            // its four top-level elements IData, R1, Base and Device, so no instance was made.
            Assert.Equal(new[] { "P2", "P1" }, Names(ports));
            Assert.Equal(new[] { iData.ElementID, r1.ElementID }, ports[1].Connectors.Cast<Connector>().Select(c => c.SupplierID));
            Assert.Equal(new[] { ports[1].ElementID, ports[0].ElementID, device.ElementID },
                diagram.DiagramObjects.Cast<DiagramObject>().Select(o => o.ElementID));
            Assert.Equal(4, _model.Elements.Count);
        }

        [Fact]
        public void KpisAreCreatedAsInstancesOfTheirClassAndFoundOnComponents()
        {
            // The name carries an apostrophe, so every lookup by it has to cope with a quote.
            Element kpiClass = Add(_model.Elements, "Operator's KPI", "Class", "SGAM_KPI");
            Add(_model.Elements, "Plain", "Class", "Other");
            Element meter = Add(_model.Elements, "Meter", "Node", "Node", true);
            Element login = Add(_model.Elements, "Login", "GSCAM::Use Case", "GSCAM::High Level Use Case", true);

            Assert.Same(kpiClass, ModelElementLogic.GetKPIClassElement(_repository, "Operator's KPI"));
            // Plain has a stereotype other than SGAM_KPI and is not found; an unknown KPI name
            // gives no entry.
            Assert.Null(ModelElementLogic.GetKPIClassElement(_repository, "Plain"));
            Assert.Null(ModelElementLogic.CreateKPIEntryForElement(_repository, meter, "Unknown"));
            Element entry = ModelElementLogic.CreateKPIEntryForElement(_repository, meter, "Operator's KPI");
            ModelElementLogic.CreateKPIEntryForElement(_repository, login, "Operator's KPI");

            // The entry is an Object in Meter's package whose classifier is the KPI class, while
            // Meter itself has no classifier.
            Assert.Equal("Object", entry.Type);
            Assert.Equal(_model.PackageID, entry.PackageID);
            Assert.Same(kpiClass, ModelElementLogic.GetClassifierElement(_repository, entry));
            Assert.Null(ModelElementLogic.GetClassifierElement(_repository, meter));
            List<ModelElement> modelElements = ModelElementLogic.ExtractElements(_repository);
            Assert.Equal(new[] { "Operator's KPI" }, KPILogic.ExtractElementKPIs(_repository, modelElements.Single(me => me.Name == "Meter")));
            // Login got an entry as well, yet no KPI is reported for it; only Meter's is.
            Assert.Empty(KPILogic.ExtractElementKPIs(_repository, modelElements.Single(me => me.Name == "Login")));
        }

        [Fact]
        public void GetObjectRunstateReadsAVariableByNameIgnoringCase()
        {
            Element meter = Add(_model.Elements, "Meter", "Object");
            // RunState holds one variable between @VAR and @ENDVAR, with its name after Variable=
            // and its value after Value=.
            meter.RunState = "@VAR;Variable=Speed;Value=42;Op==;@ENDVAR;";

            // speed finds Speed because names compare without case; a variable that is absent
            // gives null.
            Assert.Equal("42", ModelElementLogic.GetObjectRunstate(_repository, meter, "speed"));
            Assert.Null(ModelElementLogic.GetObjectRunstate(_repository, meter, "Torque"));
        }

        [Fact]
        public void TypeMapsAndTheirDefaults()
        {
            Assert.Equal("invokes", ModelElementLogic.GetConnectionTypeFromElements(ElementTypes.BusinessUseCase, ElementTypes.HighLevelUseCase));
            Assert.Equal("Association", ModelElementLogic.GetConnectionTypeFromElements(ElementTypes.HighLevelUseCase, ElementTypes.LogicalActor));
            // Only the first two pairs give something other than trace here.
            Assert.Equal("trace", ModelElementLogic.GetConnectionTypeFromElements(ElementTypes.LogicalActor, ElementTypes.Component));
            Assert.Equal("trace", ModelElementLogic.GetConnectionTypeFromElements(ElementTypes.LogicalActor, ElementTypes.BusinessActor));
            Assert.Equal("trace", ModelElementLogic.GetConnectionTypeFromElements(ElementTypes.UseCase, ElementTypes.UseCase));

            // A GSCAM:: prefix is optional when reading a stereotype, and an empty, Node or
            // unknown stereotype reads as Component.
            Assert.Equal(ElementTypes.UseCase, "GSCAM::Use Case".GetElementTypeFromStereotype());
            Assert.Equal(ElementTypes.UseCase, "Use Case".GetElementTypeFromStereotype());
            Assert.Equal(ElementTypes.HighLevelUseCase, "High Level Use Case".GetElementTypeFromStereotype());
            Assert.Equal(ElementTypes.Component, "".GetElementTypeFromStereotype());
            Assert.Equal(ElementTypes.Component, "Node".GetElementTypeFromStereotype());
            Assert.Equal(ElementTypes.Component, "Other".GetElementTypeFromStereotype());
            Assert.Equal("GSCAM::High Level Use Case", ElementTypes.HighLevelUseCase.GetStereotypeFromElementType());
            Assert.Equal("GSCAM::Use Case", ElementTypes.UseCase.GetStereotypeFromElementType());
            // Business Actor gives the plain Node stereotype, without the GSCAM:: prefix.
            Assert.Equal("Node", ElementTypes.BusinessActor.GetStereotypeFromElementType());
            Assert.Equal("GSCAM::Use Case", ModelElementLogic.GetGenericTypeFromElementType(ElementTypes.HighLevelUseCase));

            // A child takes its parent's default child type: a High Level Use Case gets Use Case,
            // a Logical Actor gets Component.
            Assert.Equal(ElementTypes.UseCase, ModelElementLogic.GetDefaultChildElementType(ElementTypes.HighLevelUseCase));
            Assert.Equal(ElementTypes.Component, ModelElementLogic.GetDefaultChildElementType(ElementTypes.LogicalActor));
            Assert.Equal(ElementTypes.UseCase, new TransformChildItem("Child", new TransformItem(ElementTypes.HighLevelUseCase, "Parent")).ElementType);

            Assert.Equal("GSCAM Toolbox::Problem Space Overview", ModelElementLogic.GetDiagramTypeFromMatrixType("Problem Space Overview"));
            // Any other matrix type, and a Use Case element type, fall back to the UML Composite
            // Structure diagram type.
            Assert.Equal("UML Structural::Composite Structure", ModelElementLogic.GetDiagramTypeFromMatrixType("Other"));
            Assert.Equal("UML Structural::Composite Structure", ModelElementLogic.GetDiagramTypeFromElementType(ElementTypes.UseCase));
        }
    }
}
