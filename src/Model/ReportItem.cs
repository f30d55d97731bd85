/*
 * Top-level entry of a report tree. It holds a description, an optional EA element and an
 * observable list of ReportChildItem entries, which GetChildItems exposes as IReportItem.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Toolbox.Core.Helpers;
using EA;

namespace GSCAMToolbox.Model
{
    public class ReportItem : ObservableObject, IReportItem
    {
        public bool IsParent { get { return true; } }
        public string Description { get; set; }
        public Element Element { get; set; }
        private ObservableCollection<ReportChildItem> _childItems = new ObservableCollection<ReportChildItem>();
        /// <summary>
        /// The setter swaps the whole collection; GetChildItems then returns the new one, not a
        /// copy.
        /// </summary>
        public ObservableCollection<ReportChildItem> ChildItems
        {
            get { return _childItems; }
            set { _childItems = value; }
        }

        public ReportItem()
        {
        }

        public ReportItem(string description)
        {
            Description = description;
        }

        /// <summary>
        /// The element must be non-null; the description starts out as the element's name.
        /// </summary>
        public ReportItem(Element element)
        {
            Element = element;
            Description = element.Name;
        }

        public IEnumerable<IReportItem> GetChildItems()
        {
            return _childItems;
        }
    }
}
