/*
 * Lists the names of KPI classifiers attached to a component: connected elements of type Object
 * are resolved to their classifiers, and only those stereotyped SGAM_KPI contribute their names.
 */
using System.Collections.Generic;
using System.Linq;

namespace GSCAMToolbox.Logic
{
    public class KPILogic
    {
        private const string KpiType = "Object";
        private const string KpiStereotype = "SGAM_KPI";

        public static List<string> ExtractElementKPIs(EA.Repository repository, Model.ModelElement element)
        {
            var kpis = new List<string>();
            // Non-component elements get an empty list rather than null.
            if (element.ElementType != Model.ElementTypes.Component) return kpis;

            kpis.AddRange(
                            element.ConnectedToElements.Where(elem => elem.Type == KpiType)
                                .Select(elem => ModelElementLogic.GetClassifierElement(repository, elem))
                                .Where(root => root != null && root.Stereotype == KpiStereotype)
                                .Select(root => root.Name)
                );
            return kpis;
        }
    }
}
