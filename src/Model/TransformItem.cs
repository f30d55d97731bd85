/*
 * Items for a transformation tree. TransformItem is a parent that carries an element type, an
 * optional EA element and an observable list of TransformChildItem entries; TransformChildItem is
 * a leaf that links back to its parent. Parents create a diagram by default and children do not. A
 * child built from a name and a parent takes its element type from
 * ModelElementLogic.GetDefaultChildElementType, based on the parent's type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Toolbox.Core.Helpers;
using GSCAMToolbox.Logic;
using EA;

namespace GSCAMToolbox.Model
{
    public class TransformItem : ObservableObject, ITransformItem
    {
        public bool ShouldCreateDiagram { get; set; } = true;

        public bool IsParent { get { return true; } }

        public string Name { get; set; }

        public Element Element { get; set; }
        public ElementTypes ElementType { get; set; }

        private ObservableCollection<TransformChildItem> _childItems = new ObservableCollection<TransformChildItem>();
        /// <summary>
        /// The setter swaps the whole collection, and GetChildItems returns whichever collection is
        /// current.
        /// </summary>
        public ObservableCollection<TransformChildItem> ChildItems
        {
            get { return _childItems; }
            set { _childItems = value; }
        }

        public TransformItem()
        {
        }

        public TransformItem(ElementTypes elementType, string name)
        {
            ElementType = elementType;
            Name = name;
        }

        /// <summary>
        /// The element must be non-null; Name is taken from it when the item is created.
        /// </summary>
        public TransformItem(Element element, ElementTypes elementType)
        {
            Element = element;
            ElementType = elementType;
            Name = element.Name;
        }

        public IEnumerable<ITransformItem> GetChildItems()
        {
            return _childItems;
        }
    }

    public class TransformChildItem : ObservableObject, ITransformItem
    {
        public TransformChildItem(ElementTypes elementType, string name)
        {
            ElementType = elementType;
            Name = name;
        }

        /// <summary>
        /// The parent must be non-null, because its ElementType picks this child's default type.
        /// </summary>
        public TransformChildItem(string name, TransformItem parent)
        {
            Name = name;
            Parent = parent;

            ElementType= ModelElementLogic.GetDefaultChildElementType(parent.ElementType);
        }

        public bool IsParent { get { return false; } }

        public bool ShouldCreateDiagram { get; set; }

        public Element Element { get; set; }
        public ElementTypes ElementType { get; set; }

        public TransformItem Parent { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Returns null, not an empty list, as IsParent false signals.
        /// </summary>
        public IEnumerable<ITransformItem> GetChildItems()
        {
            return null;
        }
    }
}
