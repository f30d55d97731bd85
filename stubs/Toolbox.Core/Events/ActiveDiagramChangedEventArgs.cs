// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System;
using EA;

namespace Toolbox.Core.Events
{
    public class ActiveDiagramChangedEventArgs : EventArgs
    {
        public ActiveDiagramChangedEventArgs(bool isOpen, Diagram diagram)
        {
            IsOpen = isOpen;
            Diagram = diagram;
        }

        public bool IsOpen { get; }
        public Diagram Diagram { get; }
    }
}
