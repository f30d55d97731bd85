// The start: a window standing in for EA's main window. It does EA's part for the add-in over a
// small repository, and no more.
using System;
using System.Windows.Forms;
using EA;
using GSCAMToolbox;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// EA's location name for the main menu, sent with every menu call below.
        /// </summary>
        private const string Location = "MainMenu";

        [STAThread]
        private static void Main()
        {
            // The repository gets one root package before the add-in connects, so it finds a model
            // from the start.
            var repository = new Repository();
            repository.Models.AddNew("Model", "Package");

            // What EA calls when it starts.
            var addin = new Addin();
            addin.EA_Connect(repository);
            addin.EA_OnInitializeTechnologies(repository);
            addin.EA_OnPostInitialized(repository);
            addin.EA_FileOpen(repository);

            // An empty menu name asks for the header, a string; asking again with that header
            // gives the items as a string array, which the casts require.
            var header = (string)addin.EA_GetMenuItems(repository, Location, "");
            var headerItem = new ToolStripMenuItem(header);
            foreach (string itemName in (string[])addin.EA_GetMenuItems(repository, Location, header))
            {
                var item = new ToolStripMenuItem(itemName);
                // Each click reports its own item, since the foreach variable is a fresh one on
                // every pass.
                item.Click += (sender, e) => addin.EA_MenuClick(repository, Location, header, itemName);
                headerItem.DropDownItems.Add(item);
            }
            // Asked each time the menu drops down; only isEnabled is applied, and an item counts
            // as enabled unless the add-in clears it.
            headerItem.DropDownOpening += (sender, e) =>
            {
                foreach (ToolStripMenuItem item in headerItem.DropDownItems)
                {
                    bool isEnabled = true;
                    bool isChecked = false;
                    addin.EA_GetMenuState(repository, Location, header, item.Text, ref isEnabled, ref isChecked);
                    item.Enabled = isEnabled;
                }
            };

            var menuBar = new MenuStrip();
            menuBar.Items.Add(headerItem);
            var window = new Form { Text = "EA (example host)", Width = 640, Height = 400, MainMenuStrip = menuBar };
            window.Controls.Add(menuBar);
            // Closing the window ends the session the way EA does: the file closes first, then the
            // add-in disconnects.
            window.FormClosing += (sender, e) =>
            {
                addin.EA_FileClose(repository);
                addin.EA_Disconnect();
            };
            Application.Run(window);
        }
    }
}
