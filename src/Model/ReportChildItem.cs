/*
 * Leaf entry of a report tree: a description with an optional EA element and a link back to its
 * ReportItem parent. It reports IsParent as false and returns null for its children, so callers
 * must check before iterating.
 */
using System.Collections.Generic;
using Toolbox.Core.Helpers;
using EA;

namespace GSCAMToolbox.Model
{
    public class ReportChildItem : ObservableObject, IReportItem
    {
        public bool IsParent { get { return false; } }

        public Element Element { get; set; }
        public ReportItem Parent { get; set; }
        public string Description { get; set; }

        public ReportChildItem(string description)
        {
            Description = description;
        }

        public ReportChildItem(string description, ReportItem parent)
        {
            Description = description;
            Parent = parent;
        }

        public IEnumerable<IReportItem> GetChildItems()
        {
            return null;
        }
    }
}
