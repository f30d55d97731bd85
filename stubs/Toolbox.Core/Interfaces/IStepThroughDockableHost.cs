// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// The add-in side of the step-through window: its title, its steps' file, and the commands
    /// the steps run.
    /// </summary>
    public interface IStepThroughDockableHost
    {
        string DockableTitle { get; }
        string DockableConfigPath { get; }
        IStepThroughDockable Dockable { get; set; }

        bool IsItemEnabled(string command);
        bool IsItemVisible(string command);
        void ExecuteCommand(string command, string parameter);
    }
}
