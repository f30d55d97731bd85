using System.Collections.Generic;
using EA;

namespace GSCAMToolbox.Model
{
    /// <summary>
    /// A node of a transformation tree. TransformModel creates the Element of an item that has
    /// none.
    /// </summary>
    public interface ITransformItem
    {
        bool IsParent { get; }
        string Name { get; }
        Element Element { get; set; }
        ElementTypes ElementType { get; }
        bool ShouldCreateDiagram { get; }
        IEnumerable<ITransformItem> GetChildItems();
    }
}
