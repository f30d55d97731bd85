// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
namespace Toolbox.Core.Interfaces
{
    public interface IToolboxCore
    {
        /// <summary>
        /// Shows the step-through window registered for the add-in.
        /// </summary>
        void ActivateDockableWindow();
    }
}
