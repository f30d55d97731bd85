// Replacement of the maker's Toolbox.Core library, written from its callers in this project. It
// stands in for the maker's cross-matrix builder.
using System.Collections.Generic;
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
            var columns = new List<string>();
            var rowsUsed = new Dictionary<string, int>();
            foreach (DiagramObject diagramObject in diagram.DiagramObjects)
            {
                string stereotype = repository.GetElementByID(diagramObject.ElementID)?.Stereotype ?? "";
                if (!columns.Contains(stereotype))
                {
                    columns.Add(stereotype);
                    rowsUsed[stereotype] = 0;
                }

                int width = diagramObject.right - diagramObject.left;
                int height = diagramObject.bottom - diagramObject.top;
                diagramObject.left = columns.IndexOf(stereotype) * ColumnWidth;
                diagramObject.top = rowsUsed[stereotype]++ * RowHeight;
                diagramObject.right = diagramObject.left + width;
                diagramObject.bottom = diagramObject.top + height;
                diagramObject.Update();
            }
            diagram.Update();
        }
    }
}
