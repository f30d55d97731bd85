// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// The step-through window's control.
    /// </summary>
    public interface IStepThroughDockable
    {
        /// <summary>
        /// The core hands the control its host when it registers the window.
        /// </summary>
        IStepThroughDockableHost Host { get; set; }

        /// <summary>
        /// Setting a chapter's name shows its explanation and steps.
        /// </summary>
        string ShowExplanationChapter { get; set; }
    }
}
