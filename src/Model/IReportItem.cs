using System.Collections.Generic;
using EA;

namespace GSCAMToolbox.Model
{
    /// <summary>
    /// A node of a report tree: a parent with children, or a leaf.
    /// </summary>
    public interface IReportItem
    {
        bool IsParent { get; }
        string Description { get; }
        Element Element { get; }
        IEnumerable<IReportItem> GetChildItems();
    }
}
