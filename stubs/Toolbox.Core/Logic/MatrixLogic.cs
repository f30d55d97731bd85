// Replacement of the maker's Toolbox.Core library, written from its callers in this project. It
// stands in for the maker's cross-matrix builder.
using System.Linq;
using EA;

namespace Toolbox.Core.Logic
{
    public class MatrixLogic
    {
        private const int ColumnWidth = 150;
        private const int RowHeight = 100;

        /// <summary>
        /// Arranges the diagram's objects as a grid: one column per distinct stereotype of their
        /// elements, in first-seen order, each stereotype's elements stacked down its column.
        /// </summary>
        public static void CreateMatrixInDiagram(Repository repository, Diagram diagram, string matrixType)
        {
            int column = 0;
            foreach (IGrouping<string, DiagramObject> stereotypeColumn in diagram.DiagramObjects.Cast<DiagramObject>()
                .GroupBy(diagramObject => repository.GetElementByID(diagramObject.ElementID)?.Stereotype ?? ""))
            {
                int row = 0;
                foreach (DiagramObject diagramObject in stereotypeColumn)
                {
                    int width = diagramObject.right - diagramObject.left;
                    int height = diagramObject.bottom - diagramObject.top;
                    diagramObject.left = column * ColumnWidth;
                    diagramObject.top = row++ * RowHeight;
                    diagramObject.right = diagramObject.left + width;
                    diagramObject.bottom = diagramObject.top + height;
                    diagramObject.Update();
                }
                column++;
            }
            diagram.Update();
        }
    }
}
