/*
 * Builds a sample GTPUMasterDialog and runs it inside a plain host Form. The dialog fills a
 * checkbox list with seven named entries, and a menu switches the list's view. Main creates the
 * host, has the dialog attach itself through ShowMe, and starts the message loop on the host.
 * Closing the dialog ends the application through Application.Exit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace TpsExample
{
    /// <summary>
    /// A GTPUMasterDialog holding a Tps ListView, with a CommandBar menu whose "View" item drops
    /// down a menu that switches the list between details and large icons.
    /// </summary>
    internal class ExampleDialog : GTPUMasterDialog
    {
        public ExampleDialog()
        {
            Text = "Tps controls example";
            ListView list = new ListView();
            // The list is inset 5 pixels on every side, so the width and height each lose 10 and
            // the list stays inside MainPanel.
            list.Bounds = new Rectangle(5, 5, MainPanel.Width - 10, MainPanel.Height - 10);
            list.View = View.Details;
            list.CheckBoxes = true;
            list.Columns.Add("Name", 300, HorizontalAlignment.Left);
            list.Columns.Add("Type", 200, HorizontalAlignment.Left);
            foreach (string name in new[] { "Robot 1", "Robot 3", "Conveyor", "Robot 2", "Welder", "Gripper", "Camera" })
            {
                ListViewItem item = new ListViewItem(name);
                // Only names that start with "Robot" get "Manipulator" in the Type column;
                // "Conveyor", for example, gets "Device".
                item.SubItems.Add(name.StartsWith("Robot") ? "Manipulator" : "Device");
                list.Items.Add(item);
            }
            MainPanel.Controls.Add(list);

            Menu = new MainMenu();
            MenuItem view = new MenuItem("View");
            MenuItem details = new MenuItem("Details");
            MenuItem icons = new MenuItem("Large icons");
            // Both handlers capture the local list, so each menu click changes the same ListView
            // that was added to MainPanel.
            details.Click += delegate { list.View = View.Details; };
            icons.Click += delegate { list.View = View.LargeIcon; };
            view.MenuItems.Add(details);
            view.MenuItems.Add(icons);
            Menu.MenuItems.Add(view);
            ActionItemEnabled = true;
            CancelItemEnabled = true;
            // Application.Run is tied to the host form and not to the dialog, so closing the
            // dialog ends the loop here.
            Closed += delegate { Application.Exit(); };
        }

        [STAThread]
        private static void Main()
        {
            Form form = new Form();
            form.ClientSize = new Size(640, 390);
            new ExampleDialog().ShowMe(form);
            Application.Run(form);
        }
    }
}
