// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using Toolbox.Core.Helpers;
using Toolbox.Core.Model;

namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// What the core and the add-in's logic read of the add-in.
    /// </summary>
    public interface IToolboxInfo : IToolboxAddin
    {
        Logger Logger { get; }
        StabilityTypes Stability { get; }
        AssemblyInfo Info { get; }
        IStepThroughDockableHost DockableHost { get; }
        IToolboxAddin AddIn { get; }

        /// <summary>
        /// The MDG technology file that EA_OnInitializeTechnologies hands to EA.
        /// </summary>
        string MdgTechnologyPath { get; }
    }
}
