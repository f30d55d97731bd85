/*
 * Drives Addin through the entry points EA calls, each test on a fresh in-memory Repository
 * holding one root package. The tests check connecting, the technology XML and the log written on
 * disconnect, the main menu and its About command, events as CommandHandlerLogic sees them, the
 * GSCAM StepThrough window, the config file that moves its path, and unknown commands.
 * CloseAboutDialogOpenedBy lets a test run a command that opens the About dialog without blocking.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EA;
using GSCAMToolbox.Logic;
using Toolbox.Core.BaseGUI;
using Xunit;

// WinForms and ModelElementLogic's element cache are not shared across threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GSCAMToolbox.Tests
{
    /// <summary>
    /// The add-in as EA calls it.
    /// </summary>
    public class AddinTests
    {
        private readonly Repository _repository = new Repository();
        private readonly Addin _addin = new Addin();

        public AddinTests()
        {
            _repository.Models.AddNew("Model", "Package");
        }

        /// <summary>
        /// Runs the action and closes the About dialog it opens; gives the dialog's title, or null
        /// when none opened.
        /// </summary>
        internal static string CloseAboutDialogOpenedBy(Action action)
        {
            string title = null;
            // Application.Idle is raised only while a message loop is pumping, so this runs while
            // the dialog's loop waits inside action and finds nothing once action has returned.
            EventHandler closer = (sender, e) =>
            {
                AboutForm dialog = Application.OpenForms.OfType<AboutForm>().FirstOrDefault();
                if (dialog != null)
                {
                    title = dialog.Text;
                    dialog.Close();
                }
            };
            Application.Idle += closer;
            try
            {
                action();
            }
            finally
            {
                // Removed even when action throws, since Idle is a static event and a left-over
                // handler would go on closing About dialogs in later tests.
                Application.Idle -= closer;
            }
            return title;
        }

        [Fact]
        public void ConnectKeepsTheRepositoryAndHandsOverTheTechnology()
        {
            Assert.Equal("", _addin.EA_Connect(_repository));
            Assert.Same(_repository, _addin.App.Repository);

            var technology = (string)_addin.EA_OnInitializeTechnologies(_repository);
            Assert.Contains("<Stereotype name=\"High Level Use Case\"", technology);
            Assert.Contains("<Stereotype name=\"Use Case Overview\"", technology);

            // A fresh GUID, so text left in Toolbox.log by earlier runs cannot pass; the file must
            // hold the marker once the add-in disconnects.
            string marker = Guid.NewGuid().ToString();
            _addin.Logger.AppendToLog(marker);
            _addin.EA_Disconnect();
            Assert.Contains(marker, File.ReadAllText(Path.Combine(Path.GetTempPath(), "Toolbox.log")));
        }

        [Fact]
        public void MenuOffersTheHeaderItsItemsAndRunsAbout()
        {
            _addin.EA_Connect(_repository);
            Assert.Equal("SMAD Toolbox", _addin.EA_GetMenuItems(_repository, "MainMenu", ""));
            Assert.Equal("", _addin.EA_GetMenuItems(_repository, "MainMenu", "Other"));

            // Both flags start opposite to a plain default: the add-in must set isEnabled to true,
            // and isChecked, starting true, must stay true.
            bool isEnabled = false;
            bool isChecked = true;
            _addin.EA_GetMenuState(_repository, "MainMenu", "SMAD Toolbox", "About", ref isEnabled, ref isChecked);
            Assert.True(isEnabled);
            Assert.True(isChecked);

            Assert.Equal("GSCAM Toolbox", CloseAboutDialogOpenedBy(() => _addin.EA_MenuClick(_repository, "MainMenu", "SMAD Toolbox", "About")));
        }

        [Fact]
        public void RepositoryAndDiagramEventsReachTheCommandHandler()
        {
            // Created from the add-in before any event is raised; each assertion reads its state
            // after the add-in has handled the event.
            var commandHandler = new CommandHandlerLogic(_addin);
            Package model = _repository.Models.GetAt(0);
            Diagram diagram = model.Diagrams.AddNew("Overview", "GSCAM Toolbox::Use Case Overview");

            _addin.EA_FileOpen(_repository);
            Assert.True(commandHandler.IsProjectOpen());
            _addin.EA_FileClose(_repository);
            Assert.False(commandHandler.IsProjectOpen());
            _addin.EA_FileNew(_repository);
            Assert.True(commandHandler.IsProjectOpen());

            Assert.False(commandHandler.IsDiagramOpen());
            // The diagram is opened in the repository first, as EA does before the event; the
            // event then resets MatrixCreationMessage from the marker text to Generate Diagram.
            _repository.OpenDiagram(diagram.DiagramID);
            commandHandler.MatrixCreationMessage = "changed";
            _addin.EA_OnPostOpenDiagram(_repository, diagram.DiagramID);
            Assert.True(commandHandler.IsDiagramOpen());
            Assert.Equal("Generate Diagram", commandHandler.MatrixCreationMessage);

            // A tab with diagram ID 0 counts as no open diagram, even though the repository still
            // holds one open.
            _addin.EA_OnTabChanged(_repository, "Start Page", 0);
            Assert.False(commandHandler.IsDiagramOpen());
            _addin.EA_OnTabChanged(_repository, "Overview", diagram.DiagramID);
            Assert.True(commandHandler.IsDiagramOpen());
            _addin.EA_OnPostCloseDiagram(_repository, diagram.DiagramID);
            Assert.False(commandHandler.IsDiagramOpen());
            // The new-diagram event answers false yet marks a diagram open again.
            Assert.False(_addin.EA_OnPostNewDiagram(_repository, new EventProperties(new EventProperty { Name = "DiagramID", Value = diagram.DiagramID })));
            Assert.True(commandHandler.IsDiagramOpen());

            // No add-in event follows: IsDiagramOpen turns false from the repository's state
            // alone.
            _repository.CloseDiagram(diagram.DiagramID);
            Assert.False(commandHandler.IsDiagramOpen());
        }

        [Fact]
        public void StepThroughCommandShowsTheWindowWhoseStepRunsItsCommand()
        {
            _addin.EA_Connect(_repository);
            _addin.EA_OnPostInitialized(_repository);
            Assert.Equal(new[] { "GSCAM StepThrough", "About" }, _addin.EA_GetMenuItems(_repository, "MainMenu", "SMAD Toolbox"));
            // The control sits in the form AddWindow created, which is not shown until the menu
            // click.
            var dockable = (Control)_addin.Dockable;
            Assert.False(dockable.Visible);

            _addin.EA_MenuClick(_repository, "MainMenu", "SMAD Toolbox", "GSCAM StepThrough");
            Assert.True(dockable.Visible);
            Assert.Equal("GSCAM Toolbox", dockable.FindForm().Text);
            // The button sits one level down, inside a child control of the dockable, and exactly
            // one exists there.
            Button step = Assert.Single(dockable.Controls.Cast<Control>().SelectMany(panel => panel.Controls.OfType<Button>()));
            Assert.Equal("About the GSCAM Toolbox", step.Text);
            Assert.True(step.Enabled);
            Assert.Equal("GSCAM Toolbox", CloseAboutDialogOpenedBy(step.PerformClick));
            // Dispose rather than Close, since the repository's window cancels every close and
            // only hides.
            dockable.FindForm().Dispose();
        }

        [Fact]
        public void StepThroughConfigSettingMovesTheConfigPath()
        {
            string assemblyPath = typeof(Addin).Assembly.Location;
            string directory = Path.GetDirectoryName(assemblyPath);
            Assert.Equal(Path.Combine(directory, "GSCAMStepThrough.xml"), _addin.DockableConfigPath);

            // A config file beside the assembly with a StepThroughConfig setting moves the path to
            // that name in the same folder; the same Addin instance sees the change, so the path
            // is read anew on each access.
            File.WriteAllText(assemblyPath + ".config",
                "<configuration><appSettings><add key=\"StepThroughConfig\" value=\"Other.xml\" /></appSettings></configuration>");
            try
            {
                Assert.Equal(Path.Combine(directory, "Other.xml"), _addin.DockableConfigPath);
            }
            finally
            {
                File.Delete(assemblyPath + ".config");
            }
        }

        [Fact]
        public void UnknownCommandsAreEnabledVisibleAndIgnored()
        {
            Assert.True(_addin.IsItemEnabled("No such command"));
            Assert.True(_addin.IsItemVisible("No such command"));
            // Null means no About dialog opened while the command ran.
            Assert.Null(CloseAboutDialogOpenedBy(() => _addin.ExecuteCommand("No such command", "")));
        }
    }
}
