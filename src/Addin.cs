/*
 * Connects the add-in to EA through COM. EA calls the EA_ methods, and most of them pass the call
 * straight to the AddinBase held in _core, which owns the App, the repository and diagram events,
 * and the add-in settings. Menu building, menu state and menu clicks go through a
 * CommandHandlerLogic, and so do the IToolboxInfo command methods. The Addin is also its own
 * dockable host: it supplies the title and config path of the step-through window, which _core
 * registers during EA_OnPostInitialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Toolbox.Core;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Helpers;
using Toolbox.Core.Interfaces;
using Toolbox.Core.Model;
using EA;
using GSCAMToolbox.Logic;
using GSCAMToolbox.Properties;
using File = System.IO.File;

namespace GSCAMToolbox
{
    [Guid("2356AE68-3CE2-4799-9824-2FC43FA999B2")]
    [ComVisible(true)]
    public partial class Addin : MarshalByRefObject, IToolboxInfo, IStepThroughDockableHost
    {
        /// <summary>
        /// CommandHandlerLogic logs through this same instance by way of Toolbox.Logger.
        /// </summary>
        public Logger Logger { get; set; } = new Logger();
        /// <summary>
        /// CommandHandlerLogic.CheckMinStability compares each command's required level against
        /// this value to decide whether the command is visible.
        /// </summary>
        public StabilityTypes Stability { get; set; }
        #region not implemented properties (forced by IToolBox)

        public AssemblyInfo Info { get; set; }

        public string AddinShortName { get; } = "GSCAM";

        /// <summary>
        /// Returns this, so the add-in is its own dockable host and the two sides share one
        /// Dockable and one DockableTitle.
        /// </summary>
        public IStepThroughDockableHost DockableHost
        {
            get { return this; }
        }

        public IToolboxAddin AddIn
        {
            get { return this; }
        }

        #endregion

        #region not used interface properties

        public string MdgTechnologyPath
        {
            // Depends on Info, which the constructor sets, so it must not be read before
            // construction completes.
            get { return Path.Combine(Info.AssemblyDirectory, "GSCAMToolbox.xml"); }
        }

        public string ReferenceDataPath { get { return null; } }

        #endregion

        // minimum EA version to use the dockable toolbox window
        protected const int MinEaVersionForDockable = 1113;

        /// <summary>
        /// Most COM entry points and both relayed events pass through this object, so it must exist
        /// before anything subscribes to the events.
        /// </summary>
        private readonly AddinBase _core;

        private readonly CommandHandlerLogic _commandHandler;

        /// <summary>
        /// Order matters here, because CommandHandlerLogic's constructor subscribes to
        /// ActiveDiagramChanged and ActiveRepositoryChanged through this object, and those events
        /// forward to _core.
        /// </summary>
        public Addin()
        {
            _core=new AddinBase(this);
            Info = new AssemblyInfo(GetType().Assembly);
            // Must run after _core is assigned; otherwise the event subscriptions in
            // CommandHandlerLogic would reach a null _core.
            _commandHandler=new CommandHandlerLogic(this);
        }

        public bool IsItemEnabled(string command)
        {
            return _commandHandler.IsCommandEnabled(command);
        }

        public bool IsItemVisible(string command)
        {
            return _commandHandler.IsCommandVisible(command);
        }

        public void ExecuteCommand(string command, string parameter)
        {
            _commandHandler.ExecuteCommand(command, parameter);
        }

        /// <summary>
        /// OnShowStepThrough passes the same resource to ShowAddinWindow, so the window is found by
        /// this exact title.
        /// </summary>
        public string DockableTitle { get; } = Resources.DockableTitle; // normally it's the GUI Controller name

        public string DockableConfigPath
        {
            // The file name comes from the add-in setting StepThroughConfig and defaults to
            // GSCAMStepThrough.xml, resolved against the assembly directory, e.g. the default
            // gives <assembly dir>\GSCAMStepThrough.xml.
            get { return Path.Combine(Info.AssemblyDirectory, GetAddInSetting("StepThroughConfig", "GSCAMStepThrough.xml")); }
        }

        public IStepThroughDockable Dockable { get; set; }

        #region Toolbox implementation (generic)

        public EA.App App
        {
            get { return _core.App; }
            set { _core.App = value; }
        }

        public IToolboxCore Core
        {
            get { return _core; }
        }
        #endregion
        #region Windows interface for COM

        /// <summary>
        /// Handlers are attached to _core's own event, so they fire whenever _core raises it, with
        /// no copy kept here.
        /// </summary>
        public event EventHandler ActiveRepositoryChanged
        {
            add { _core.ActiveRepositoryChanged+=value; }
            remove { _core.ActiveRepositoryChanged -= value; }
        }

        public event EventHandler ActiveDiagramChanged
        {
            add { _core.ActiveDiagramChanged+=value; }
            remove { _core.ActiveDiagramChanged-=value; }
        }

        public string GetAddInSetting(string setting, string defaultValue)
        {
            return ((IToolboxAddin)_core).GetAddInSetting(setting, defaultValue);
        }

        /// <summary>
        /// EA first calls with an empty menuName to get the header, then calls again with that
        /// header to get its items; any other menu name gets an empty string and no items.
        /// </summary>
        public object EA_GetMenuItems(Repository repository, string location, string menuName)
        {
            List<string> itemsToAdd=new List<string>();
            // menu header
            if (menuName == "")
            {
                return Resources.MenuHeader;
            }
            
            if (menuName != Resources.MenuHeader)
            {
                return "";
            }
            
            // The order here is the order shown in the menu, because the filter below keeps it.
            itemsToAdd.AddRange(new []
                {
                    Resources.MenuShowStepThrough,
                    Resources.MenuAbout,
                });
            List<string> menuItems = new List<string>();
            // Drops items whose command is not visible, e.g. the step-through item when IsStable
            // is false; the boolean result is not used here.
            ConditionalAddItemToMenu(ref menuItems, itemsToAdd);
            Logger.Debug($">>> {Info.GetCurrentMethod()}: {itemsToAdd}");
            return menuItems.ToArray();
        }

        /// <summary>
        /// Copies to menuItems only the items whose command is visible, keeping their order.
        /// Commands with no handler count as visible. Returns true when at least one item was added.
        /// </summary>
        private bool ConditionalAddItemToMenu(ref List<string> menuItems, List<string> itemsToAdd)
        {
            int itemsCount = 0;
            foreach (string menuItem in itemsToAdd.Where((menuItem) =>
            {
                return _commandHandler.IsCommandVisible(menuItem);
            }))
            {
                menuItems.Add(menuItem);
                itemsCount++;
            }
            return itemsCount > 0;
        }

        /// <summary>
        /// Only isEnabled is set; isChecked keeps whatever value EA passed in.
        /// </summary>
        public void EA_GetMenuState(Repository repository, string location, string menuName, string itemName, ref bool isEnabled, ref bool isChecked)
        {
            Logger.Debug(">>> " + Info.GetCurrentMethod() + " Menu: " + itemName);
            isEnabled=_commandHandler.IsCommandEnabled(itemName);
        }

        public void EA_MenuClick(Repository repository, string location, string menuName, string itemName)
        {
            Logger.Info(">>> " + Info.GetCurrentMethod() + " Menu: " + itemName);
            // Uses the handler's default empty parameter; a click on a name with no registered
            // handler does nothing.
            _commandHandler.ExecuteCommand(itemName);
        }

        public void EA_OnPostInitialized(Repository repository)
        {
            // register Toolbox Step Through as a windows dockable
            _core.RegisterStepThroughDockable(this);
            ((IToolboxAddin)_core).EA_OnPostInitialized(repository);
        }

        public string EA_Connect(Repository repository)
        {
            return ((IToolboxAddin)_core).EA_Connect(repository);
        }

        public object EA_OnInitializeTechnologies(Repository repository)
        {
            return ((IToolboxAddin)_core).EA_OnInitializeTechnologies(repository);
        }

        public void EA_FileOpen(Repository repository)
        {
            ((IToolboxAddin)_core).EA_FileOpen(repository);
        }

        public void EA_FileNew(Repository repository)
        {
            ((IToolboxAddin)_core).EA_FileNew(repository);
        }

        public void EA_FileClose(Repository repository)
        {
            ((IToolboxAddin)_core).EA_FileClose(repository);
        }

        public void EA_OnPostOpenDiagram(Repository repository, int diagramId)
        {
            ((IToolboxAddin)_core).EA_OnPostOpenDiagram(repository, diagramId);
        }

        public void EA_OnPostCloseDiagram(Repository repository, int diagramId)
        {
            ((IToolboxAddin)_core).EA_OnPostCloseDiagram(repository, diagramId);
        }

        public bool EA_OnPostNewDiagram(Repository repository, EventProperties info)
        {
            return ((IToolboxAddin)_core).EA_OnPostNewDiagram(repository, info);
        }

        public void EA_OnTabChanged(Repository repository, string tabName, int diagramId)
        {
            ((IToolboxAddin)_core).EA_OnTabChanged(repository, tabName, diagramId);
        }

        /// <summary>
        /// Returning false leaves the double-click to EA's default handling.
        /// </summary>
        public bool EA_OnContextItemDoubleClicked(Repository repository, string guid, ObjectType ot)
        {
            return false;
        }

        public void EA_Disconnect()
        {
            ((IToolboxAddin)_core).EA_Disconnect();
        }

        #endregion

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so remoting lifetime expiry
        /// does not disconnect it while EA holds it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
