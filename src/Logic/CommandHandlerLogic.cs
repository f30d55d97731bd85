/*
 * Maps menu command names to handlers and decides whether each command is enabled and visible, for
 * the menu calls made by Addin. Commands sit in a dictionary keyed by their menu text, which the
 * constructor fills once; a name with no entry counts as enabled and visible and runs nothing. The
 * class also follows repository and diagram state from the add-in's events. When a diagram opens,
 * it picks the matrix creation message, and if the diagram's meta type has an explanation chapter,
 * it points the dockable window at that chapter and activates it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Toolbox.Core;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Events;
using Toolbox.Core.Helpers;
using Toolbox.Core.Interfaces;
using Toolbox.Core.Model;
using EA;
using File = System.IO.File;
using GSCAMToolbox.Model;
using GSCAMToolbox.Properties;

namespace GSCAMToolbox.Logic
{
    public class CommandHandlerLogic
    {        
        private readonly IDispatcher _dispatcher;

        private IToolboxInfo Toolbox
        {
            get;
            set;
        }

        private static readonly string StandardDiagCreateMsg =
            Resources.StepThrough_GenDiagStandard;

        /// <summary>
        /// Keyed by diagram MetaType; a meta type with no entry falls back to
        /// StandardDiagCreateMsg.
        /// </summary>
        private readonly Dictionary<string, string> _diagCreateMsg = new Dictionary<string, string>();

        readonly Dictionary<string, string> _diagMatrixType;
        // Clear name for one to many matrix
        readonly Dictionary<string, string> _matrixTypeClearname;

        /// <summary>
        /// Keyed by diagram MetaType; the value is set as the dockable's ShowExplanationChapter
        /// when such a diagram opens.
        /// </summary>
        readonly Dictionary<string, string> _diagExplainChapters = new Dictionary<string, string>();

        /// <summary>
        /// A null Enabled or Visible delegate means the command is always enabled or always
        /// visible.
        /// </summary>
        class CommandItem
        {
            internal readonly Action<string> Handler;

            internal readonly Func<bool> Enabled;

            internal readonly Func<bool> Visible;

            internal CommandItem(Action<string> handler, Func<bool> enabled = null, Func<bool> visible = null)
            {
                Handler = handler;
                Enabled = enabled;
                Visible = visible;
            }
        }

        /// <summary>
        /// Reset to the standard message, or to a meta-type-specific one, each time an opened
        /// diagram is reported.
        /// </summary>
        public string MatrixCreationMessage { get; set; } = StandardDiagCreateMsg;

        /// <summary>
        /// Toolbox.AddIn must already relay to a live core, because the two event subscriptions
        /// here are made before any command is registered.
        /// </summary>
        public CommandHandlerLogic(IToolboxInfo toolbox)
        {
            _dispatcher = new DispatcherWrapper();
            Toolbox = toolbox;
            Toolbox.AddIn.ActiveDiagramChanged += OnActiveDiagramChanged;
            Toolbox.AddIn.ActiveRepositoryChanged += OnActiveRepositoryChanged;

            RegisterCommandHandlers();
        }


        /// <summary>
        /// Keyed by resource menu text; Dictionary.Add throws if two commands share the same text.
        /// </summary>
        private readonly Dictionary<string, CommandItem> _commandHandlers = new Dictionary<string, CommandItem>();

        /// <summary>
        /// A null command throws from TryGetValue; an unknown command counts as enabled.
        /// </summary>
        public bool IsCommandEnabled(string command)
        {
            CommandItem item;
            if (!_commandHandlers.TryGetValue(command, out item))
            {
                return true;
            }

            return item.Enabled==null || item.Enabled();
        }

        public bool IsCommandVisible(string command)
        {
            CommandItem item;
            if (!_commandHandlers.TryGetValue(command, out item))
            {
                return true;
            }

            return item.Visible == null || item.Visible();
        }

        /// <summary>
        /// Unknown command names are ignored silently, so a misspelled menu item simply does
        /// nothing.
        /// </summary>
        public void ExecuteCommand(string command, string parameter="")
        {
            CommandItem item;
            if (_commandHandlers.TryGetValue(command, out item))
            {
                item.Handler(parameter);
            }
        }

        /// <summary>
        /// Resolved on every access, so it always follows the App's current repository.
        /// </summary>
        private Repository Repository => Toolbox.AddIn.App.Repository;

        private bool BatchAppend
        {
            get { return Repository.BatchAppend; }
            set { Repository.BatchAppend = value; }
        }

        private AssemblyInfo Info => Toolbox.Info;

        private Logger Logger => Toolbox.Logger;

        private bool IsRepositoryOpen { get; set; } = true;

        /// <summary>
        /// Reading Models serves as a probe: if it throws, the project counts as closed; otherwise
        /// the result is the last state reported by ActiveRepositoryChanged.
        /// </summary>
        public bool IsProjectOpen()
        {
            try
            {
                var pack = Toolbox.AddIn.App.Repository.Models;
                return IsRepositoryOpen;
            }
            catch
            {
                return false;
            }
        }

        private bool IsCurrentDiagramOpen { get; set; } = false;

        /// <summary>
        /// True only when EA returns a current diagram and the last ActiveDiagramChanged event
        /// reported a diagram as open.
        /// </summary>
        public bool IsDiagramOpen()
        {
            Diagram diag = null;
            try
            {
                diag = Toolbox.AddIn.App.Repository.GetCurrentDiagram();
            }
            catch
            {
                diag = null;
            }

            return diag != null && IsCurrentDiagramOpen;
        }
        
        private bool IsVisible { get; set; } = true;

        /// <summary>
        /// Compares enum values: the command is shown when minStability is at or above
        /// Toolbox.Stability in the enum's order, and only while IsVisible is true.
        /// </summary>
        private bool CheckMinStability(StabilityTypes minStability = StabilityTypes.stable)
        {
            return (minStability >= Toolbox.Stability) && IsVisible;
        }

        private bool IsAlpha()
        {
            return CheckMinStability(StabilityTypes.alpha);
        }

        private bool IsBeta()
        {
            return CheckMinStability(StabilityTypes.beta);
        }

        private bool IsStable()
        {
            return CheckMinStability();
        }

        #region Event delegate definitions
        /// <summary>
        /// Events with other argument types are ignored, so the diagram state only changes on
        /// ActiveDiagramChangedEventArgs.
        /// </summary>
        private void OnActiveDiagramChanged(object sender, EventArgs eventArgs)
        {
            var diagChangedEvent = eventArgs as ActiveDiagramChangedEventArgs;
            if (diagChangedEvent == null)
            {
                return;
            }

            IsCurrentDiagramOpen = diagChangedEvent.IsOpen;

            // On close the message and chapter are left as they were; only the open flag changes.
            if (!IsCurrentDiagramOpen)
            {
                return;
            }

            string matrixCreationMessage;
            // Looked up by MetaType before the chapter check, so the message updates even when the
            // diagram has no chapter.
            bool found = _diagCreateMsg.TryGetValue(diagChangedEvent.Diagram.MetaType, out matrixCreationMessage);
            MatrixCreationMessage = found ? matrixCreationMessage : StandardDiagCreateMsg;

            string chapter;
            if (!_diagExplainChapters.TryGetValue(diagChangedEvent.Diagram.MetaType, out chapter))
            {
                return;
            }

            // Dockable stays null until the window exists, and in that case the chapter is not
            // applied.
            if (Toolbox.DockableHost.Dockable!=null)
            {
                Toolbox.DockableHost.Dockable.ShowExplanationChapter = chapter;
                Toolbox.AddIn.Core.ActivateDockableWindow();
            }
        }

        private void OnActiveRepositoryChanged(object sender, EventArgs eventArgs)
        {
            ActiveRepositoryChangedEventArgs repChangedEvent = eventArgs as ActiveRepositoryChangedEventArgs;
            if (repChangedEvent != null)
            {
                // Other argument types leave IsRepositoryOpen unchanged.
                IsRepositoryOpen = repChangedEvent.IsOpen;
            }
        }

        #endregion
        private void RegisterCommandHandlers()
        {
            // Show Step Through is visible only when IsStable holds; About has no conditions, so
            // it is always enabled and visible.
            _commandHandlers.Add(Resources.MenuShowStepThrough, new CommandItem(OnShowStepThrough, null, IsStable));
            _commandHandlers.Add(Resources.MenuAbout, new CommandItem(OnAbout));
        }

        private void OnAbout(string parameter)
        {
            var aboutForm = new AboutForm("GSCAM Toolbox",
            Resources.AboutSGAMText,
            string.Format("Version: {0}", Info.AssemblyVersion),
            "jane.doe@university.example", "Jane Doe",
            Resources.GSCAMIcon);
            aboutForm.ShowDialog();
        }

        private void OnShowStepThrough(string parameter)
        {
            // The title must match Addin.DockableTitle for EA to find the registered window.
            Repository.ShowAddinWindow(Resources.DockableTitle);
            Logger.Info(">>> " + Toolbox.Info.GetCurrentMethod() + " ");
        }
    }
}
