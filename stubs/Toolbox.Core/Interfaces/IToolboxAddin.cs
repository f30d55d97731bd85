// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System;
using EA;

namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// What an add-in offers EA: its App, its core, the repository and diagram events, its
    /// settings and the EA_* calls it forwards to its core.
    /// </summary>
    public interface IToolboxAddin
    {
        App App { get; set; }
        IToolboxCore Core { get; }

        event EventHandler ActiveRepositoryChanged;
        event EventHandler ActiveDiagramChanged;

        string GetAddInSetting(string setting, string defaultValue);

        string EA_Connect(Repository repository);
        object EA_OnInitializeTechnologies(Repository repository);
        void EA_OnPostInitialized(Repository repository);
        void EA_FileOpen(Repository repository);
        void EA_FileNew(Repository repository);
        void EA_FileClose(Repository repository);
        void EA_OnPostOpenDiagram(Repository repository, int diagramId);
        void EA_OnPostCloseDiagram(Repository repository, int diagramId);
        bool EA_OnPostNewDiagram(Repository repository, EventProperties info);
        void EA_OnTabChanged(Repository repository, string tabName, int diagramId);
        void EA_Disconnect();
    }
}
