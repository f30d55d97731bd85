// Stands in for Enterprise Architect's automation interface (EA.Project).
using System.Linq;

namespace EA
{
    public class Project
    {
        private readonly Repository _repository;

        internal Project(Repository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Adds to the element's package an activity diagram named after its first scenario, with
        /// one Action element per step in Pos order. With overwriteExisting 1 a diagram of that
        /// name is replaced, together with its actions. False when the element or its scenario is
        /// missing.
        /// </summary>
        public bool GenerateDiagramFromScenario(string elementGuid, EnumScenarioDiagramType diagramType, int overwriteExisting)
        {
            Element element = _repository.ElementList.FirstOrDefault(elem => elem.ElementGUID == elementGuid);
            Scenario scenario = element?.Scenarios.Cast<Scenario>().FirstOrDefault();
            Package package = element == null ? null : _repository.GetPackageByID(element.PackageID);
            if (scenario == null || package == null)
            {
                return false;
            }

            Diagram existing = package.Diagrams.Cast<Diagram>().FirstOrDefault(diag => diag.Name == scenario.Name);
            if (existing != null && overwriteExisting == 1)
            {
                foreach (DiagramObject diagramObject in existing.DiagramObjects)
                {
                    _repository.ElementList.Remove(_repository.GetElementByID(diagramObject.ElementID));
                }
                _repository.DiagramList.Remove(existing);
            }

            Diagram diagram = package.Diagrams.AddNew(scenario.Name, "Activity");
            foreach (ScenarioStep step in scenario.Steps.Cast<ScenarioStep>().OrderBy(step => step.Pos))
            {
                Element action = package.Elements.AddNew(step.Name, "Action");
                DiagramObject diagramObject = diagram.DiagramObjects.AddNew("", "");
                diagramObject.ElementID = action.ElementID;
            }
            return true;
        }

        /// <summary>
        /// Places the diagram's objects side by side in one row, columnSpacing apart. False for an
        /// unknown GUID.
        /// </summary>
        public bool LayoutDiagramEx(string diagramGuid, int style, int iterations, int layerSpacing, int columnSpacing, bool saveToDiagram)
        {
            Diagram diagram = _repository.DiagramList.FirstOrDefault(diag => diag.DiagramGUID == diagramGuid);
            if (diagram == null)
            {
                return false;
            }

            int x = 0;
            foreach (DiagramObject diagramObject in diagram.DiagramObjects)
            {
                int width = diagramObject.right - diagramObject.left;
                diagramObject.left = x;
                diagramObject.right = x + width;
                x = diagramObject.right + columnSpacing;
            }
            return true;
        }
    }
}
