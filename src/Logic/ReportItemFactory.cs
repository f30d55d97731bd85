/*
 * Static builders for report items: each overload wraps either an EA element or a plain
 * description in a ReportItem and can fill its ChildItems, either from existing items or from
 * description strings turned into ReportChildItem instances.
 */
using System.Collections.Generic;
using System.Linq;
using GSCAMToolbox.Model;


namespace GSCAMToolbox.Logic
{
    public class ReportItemFactory
    {
        public static IReportItem NewReportItem(EA.Element element)
        {
            return new ReportItem(element);
        }

        public static IReportItem NewReportItem(string description)
        {
            return new ReportItem(description);
        }

        public static IReportItem NewReportItem(EA.Element element, IEnumerable<IReportItem> childItems)
        {
            var reportItem = new ReportItem(element);
            // Only items whose runtime type is ReportChildItem are copied; any other IReportItem
            // in the sequence, such as a ReportItem, is dropped without notice.
            foreach (var childItem in childItems.OfType<ReportChildItem>())
            {
                reportItem.ChildItems.Add(childItem);
            }
            return reportItem;
        }

        public static IReportItem NewReportItem(EA.Element element, IEnumerable<string> childDescriptions)
        {
            var reportItem = new ReportItem(element);
            // Children keep the order of the descriptions, and duplicate descriptions become
            // separate children.
            foreach (var description in childDescriptions)
            {
                reportItem.ChildItems.Add(new ReportChildItem(description));
            }
            return reportItem;
        }

        public static IReportItem NewReportItem(string description, IEnumerable<string> childDescriptions)
        {
            var reportItem = new ReportItem(description);
            foreach (var childDescription in childDescriptions)
            {
                reportItem.ChildItems.Add(new ReportChildItem(childDescription));
            }
            return reportItem;
        }
    }
}
