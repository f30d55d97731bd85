// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EA;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Events;
using Toolbox.Core.Interfaces;

namespace Toolbox.Core
{
    /// <summary>
    /// The add-in's core: it keeps the repository EA hands over, turns EA's file and diagram calls
    /// into ActiveRepositoryChanged and ActiveDiagramChanged, and hosts the step-through window.
    /// The add-in creates its core before it sets its Info, so the constructor reads none of it.
    /// </summary>
    public class AddinBase : IToolboxAddin, IToolboxCore
    {
        private readonly IToolboxInfo _toolbox;

        public AddinBase(IToolboxInfo toolbox)
        {
            _toolbox = toolbox;
        }

        public App App { get; set; }

        public IToolboxCore Core
        {
            get { return this; }
        }

        public event EventHandler ActiveRepositoryChanged;
        public event EventHandler ActiveDiagramChanged;

        /// <summary>
        /// Reads the setting from the appSettings of the add-in assembly's own config file
        /// (e.g. GSCAMToolbox.dll.config beside it), else gives defaultValue.
        /// </summary>
        public string GetAddInSetting(string setting, string defaultValue)
        {
            string configPath = _toolbox.GetType().Assembly.Location + ".config";
            if (!File.Exists(configPath))
            {
                return defaultValue;
            }
            XElement entry = XDocument.Load(configPath).Root?.Element("appSettings")?.Elements("add")
                .FirstOrDefault(add => (string)add.Attribute("key") == setting);
            return (string)entry?.Attribute("value") ?? defaultValue;
        }

        /// <summary>
        /// Registers the host's window with EA and hands the control to the host.
        /// </summary>
        public void RegisterStepThroughDockable(IStepThroughDockableHost host)
        {
            var dockable = App.Repository.AddWindow(host.DockableTitle, StepThroughDockable.ProgIdName) as IStepThroughDockable;
            if (dockable == null)
            {
                return;
            }
            dockable.Host = host;
            host.Dockable = dockable;
        }

        public void ActivateDockableWindow()
        {
            App.Repository.ShowAddinWindow(_toolbox.DockableHost.DockableTitle);
        }

        public string EA_Connect(Repository repository)
        {
            KeepRepository(repository);
            return "";
        }

        /// <summary>
        /// Hands EA the content of the MDG technology file.
        /// </summary>
        public object EA_OnInitializeTechnologies(Repository repository)
        {
            return File.ReadAllText(_toolbox.MdgTechnologyPath);
        }

        public void EA_OnPostInitialized(Repository repository)
        {
            KeepRepository(repository);
        }

        public void EA_FileOpen(Repository repository)
        {
            KeepRepository(repository);
            ActiveRepositoryChanged?.Invoke(this, new ActiveRepositoryChangedEventArgs(true));
        }

        public void EA_FileNew(Repository repository)
        {
            EA_FileOpen(repository);
        }

        public void EA_FileClose(Repository repository)
        {
            ActiveRepositoryChanged?.Invoke(this, new ActiveRepositoryChangedEventArgs(false));
        }

        public void EA_OnPostOpenDiagram(Repository repository, int diagramId)
        {
            RaiseDiagramChanged(repository, diagramId, true);
        }

        public void EA_OnPostCloseDiagram(Repository repository, int diagramId)
        {
            RaiseDiagramChanged(repository, diagramId, false);
        }

        /// <summary>
        /// The new diagram, named by the "DiagramID" property, counts as opened. Returns false, as
        /// the diagram was not changed.
        /// </summary>
        public bool EA_OnPostNewDiagram(Repository repository, EventProperties info)
        {
            RaiseDiagramChanged(repository, Convert.ToInt32(info.Get("DiagramID").Value), true);
            return false;
        }

        /// <summary>
        /// A tab without a diagram (id 0) counts as closing the diagram.
        /// </summary>
        public void EA_OnTabChanged(Repository repository, string tabName, int diagramId)
        {
            RaiseDiagramChanged(repository, diagramId, diagramId != 0);
        }

        public void EA_Disconnect()
        {
            _toolbox.Logger.FlushLog();
        }

        private void KeepRepository(Repository repository)
        {
            if (App == null)
            {
                App = new App();
            }
            App.Repository = repository;
        }

        private void RaiseDiagramChanged(Repository repository, int diagramId, bool isOpen)
        {
            ActiveDiagramChanged?.Invoke(this, new ActiveDiagramChangedEventArgs(isOpen, repository.GetDiagramByID(diagramId)));
        }
    }
}
