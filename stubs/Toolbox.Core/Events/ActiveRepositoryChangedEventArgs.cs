// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System;

namespace Toolbox.Core.Events
{
    public class ActiveRepositoryChangedEventArgs : EventArgs
    {
        public ActiveRepositoryChangedEventArgs(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public bool IsOpen { get; }
    }
}
