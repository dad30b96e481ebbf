/*
 * Exercises the touch control library's list view, text box, command bar menus, master dialog, pad
 * panel, diagnostics helpers and pendant log, each hosted in a plain Windows Forms window and
 * driven from the test thread. Taps and drags call the controls' protected mouse handlers by
 * reflection rather than sending window messages. Ui.Get reads private fields such as hit
 * rectangles, scroll indices and menu row heights, so a check can aim at or verify internal
 * layout. Tests paint a control before reading a layout rectangle from it, and they keep that
 * order throughout. Open menus and the pendant log are shared through Application.OpenForms and
 * static state, so each test closes its menus and detaches its handlers, and the assembly turns
 * off parallel test runs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using TextBox = DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    /// <summary>
    /// The touch control library in a plain Windows Forms window.
    /// </summary>
    public class TpsTests
    {
        /// <summary>
        /// Shows the control in a 640x480 window and pumps pending messages once, so the control
        /// has a handle and a parent before it is tapped; callers dispose the form with using,
        /// which also disposes the hosted control.
        /// </summary>
        private static Form Host(Control control)
        {
            Form form = new Form();
            form.ClientSize = new Size(640, 480);
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>Paints the control as the screen would; a paint that throws fails the test.</summary>
        internal static Bitmap Paint(Control control)
        {
            // The bitmap matches the control's size, and DrawToBitmap runs the control's paint
            // code into it, so an exception thrown while painting surfaces in the test.
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        private static void Tap(Control control, Point at)
        {
            // Down and up at the same point with no move in between, which the controls under test
            // treat as a single tap.
            Mouse(control, at, "OnMouseDown", "OnMouseUp");
        }

        private static void Mouse(Control control, Point at, params string[] handlers)
        {
            // One left-button event with a click count of 1 and no wheel delta is shared by every
            // handler named, and the handlers are called in the order given.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
            foreach (string handler in handlers)
                control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Returns the integer midpoint of a private Rectangle field; for example, (360, 0, 40, 40)
        /// gives (380, 20).
        /// </summary>
        private static Point Centre(Control control, string rectangle)
        {
            Rectangle r = Ui.Get<Rectangle>(control, rectangle);
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        [Fact]
        public void ListViewShowsHeadersSortsOnATapChecksScrollsAndCounts()
        {
            // A 400x300 details list with check boxes and an item counter, holding one
            // case-insensitively sorted column.
            ListView list = new ListView();
            list.Bounds = new Rectangle(0, 0, 400, 300);
            list.View = View.Details;
            list.CheckBoxes = true;
            list.ShowNumberOfItems = true;
            list.Columns.Add("Name", 300, HorizontalAlignment.Left).HeaderSorter = new CaseInsensitiveComparer();
            // Items go in from Item 20 down to Item 01, so only a sort can bring Item 01 to the
            // top.
            for (int i = 20; i >= 1; i--) list.Items.Add(new ListViewItem("Item " + i.ToString("00")));
            using (Host(list))
            {
                Bitmap shot = Paint(list);
                // A pixel in the row area must differ from one in the header band, which shows the
                // header was painted apart from the rows.
                Assert.NotEqual(shot.GetPixel(200, 100), shot.GetPixel(200, 10));

                // (20, 5) lies inside the Name header; per the asserts, the first tap sorts
                // ascending and the second sorts descending.
                Tap(list, new Point(20, 5));
                Assert.Equal("Item 01", list.Items[0].Text);
                Tap(list, new Point(20, 5));
                Assert.Equal("Item 20", list.Items[0].Text);

                Paint(list);
                int page = list.Height / list.ItemHeigth;
                // After a paint, the counter reads "1 to N of 20", where N depends on how many
                // rows fit.
                Assert.Matches("^1 to [0-9]+ of 20$", Ui.Get<string>(list, "_listCounter"));
                // One tap on the scroll-down button moves the top row by exactly one.
                Tap(list, Centre(list, "_destRectScrollDown"));
                Assert.Equal(1, list.TopItemIndex);
                Paint(list);
                Tap(list, Centre(list, "_destRectPageDown"));
                Assert.True(list.TopItemIndex > 1);

                int row = list.TopItemIndex;
                // The y value is the header height plus half a row plus 2, which puts the tap
                // inside the first visible row; with a 24-pixel header and 30-pixel rows, that is
                // 24 + 15 + 2 = 41.
                Tap(list, new Point(20, Ui.Get<int>(list, "_colHeaderHeight") + list.ItemHeigth / 2 + 2));
                Assert.True(list.Items[row].Checked);

                // A tap on the inactive scroll-up button of a zoomable list selects nothing.
                list.Zoomable = true;
                list.SelectionEnabledOverScrollbuttons = false;
                // With the top at row 0 the scroll-up button has nothing to scroll; the paint lays
                // out its rectangle before it is tapped.
                list.TopItemIndex = 0;
                Paint(list);
                int selected = list.SelectedIndex;
                Tap(list, Centre(list, "_destRectScrollUp"));
                Assert.Equal(selected, list.SelectedIndex);

                list.Items[0].SubItems[0] = new ListViewSubItem();
                // Assigning a new subitem at index 0 replaces the existing one, so the count stays
                // at one.
                Assert.Single(list.Items[0].SubItems);
                // The list is in no activation view.
                Assert.Throws<InvalidOperationException>(() => list.RegisterNotification());
            }
        }
   
        [Fact]
        public void TextBoxWrapsScrollsPlacesTheCaretAndTheWrapperEditsIt()
        {
            TextBox box = new TextBox();
            box.Bounds = new Rectangle(0, 0, 240, 80);
            box.Multiline = true;
            box.WordWrap = true;
            box.ScrollBars = ScrollBars.Vertical;
            box.CaretVisible = true;
            // Sixty 17-character phrases joined by single spaces make 1079 characters, far more
            // than one 240-pixel line, so the text must wrap into many rows.
            string text = string.Join(" ", Enumerable.Repeat("touch screen text", 60));
            box.Text = text;
            using (Host(box))
            {
                Paint(box);
                ArrayList rows = Ui.Get<ArrayList>(box, "_textBuffer");
                Assert.True(rows.Count > 20);
                // Each buffered row exposes a text property, and the rows joined in order must
                // rebuild the text exactly, so wrapping drops no spaces.
                Assert.Equal(text, string.Concat(rows.Cast<object>().Select(r => (string)r.GetType().GetProperty("text").GetValue(r))));

                // Dragging above the text, then back past the anchor, selects from the anchor on.
                Mouse(box, new Point(60, 20), "OnMouseDown");
                // The anchor is the character index under the press at (60, 20).
                int anchor = box.SelectionStart;
                Mouse(box, new Point(60, -40), "OnMouseMove");
                // Dragging above the box selects backward: the selection starts before the anchor
                // and ends at it.
                Assert.InRange(box.SelectionStart, 1, anchor - 1);
                Assert.Equal(anchor, box.SelectionStart + box.SelectionLength);
                Mouse(box, new Point(60, 60), "OnMouseMove", "OnMouseUp");
                // Moving past the anchor and releasing flips the selection so that it starts at
                // the anchor.
                Assert.Equal(anchor, box.SelectionStart);

                // Each tap must raise the scroll index by exactly one; the repaint after each tap
                // keeps the button rectangle current for the next tap.
                for (int step = 1; step <= 10; step++)
                {
                    Tap(box, Centre(box, "_destRectScrollDown"));
                    Assert.Equal(step, Ui.Get<int>(box, "_currentScrollIndex"));
                    Paint(box);
                }

                box.Text = "Hello world";
                Paint(box);
                box.Select(2, 3);
                box.Select(6, 10);
                // Select(6, 10) reaches index 16 in an 11-character text, and the assert expects
                // it to be ignored, leaving the earlier selection 2, 3 in place.
                Assert.Equal(new[] { 2, 3 }, new[] { box.SelectionStart, box.SelectionLength });
                float hello;
                // Measures "Hello" with the box's own font so the tap can land just past its last
                // letter.
                using (Graphics g = box.CreateGraphics()) hello = g.MeasureString("Hello", box.Font).Width;
                Tap(box, new Point((int)hello + 2, 10));
                // A tap 2 pixels past "Hello" puts the caret near index 5, with one character of
                // slack on either side.
                Assert.InRange(box.SelectionStart, 4, 6);
                Paint(box);
                // The caret's X must lie between half the width of "Hello" and just past its end.
                Assert.InRange(Ui.Get<Caret>(box, "_caret").Position.X, (int)hello / 2, (int)hello + 2);

                TextBoxWrapper wrapper = new TextBoxWrapper();
                wrapper.TextBox = box;
                box.Text = "abc";
                box.Select(3, 0);
                // The caret sits at 3, at the end of "abc", so the character is appended.
                wrapper.SendChar("d");
                Assert.Equal("abcd", box.Text);
                wrapper.MoveCaret(false);
                wrapper.Delete();
                // After MoveCaret(false) and Delete, "abcd" becomes "abd" with the caret at 2, so
                // the c at index 2 is the character removed.
                Assert.Equal("abd", box.Text);
                Assert.Equal(2, box.SelectionStart);
                box.Select(0, 2);
                // A typed character replaces the selection: "ab" in "abd" becomes "x", giving
                // "xd".
                wrapper.SendChar("x");
                Assert.Equal("xd", box.Text);
            }
        }

        private static Form OpenMenu()
        {
            // The most recently opened visible, undisposed form whose type is named MenuFrm, or
            // null when no menu is open.
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MenuFrm" && f.Visible && !f.IsDisposed);
        }

        [Fact]
        public void CommandBarDropDownClosesAfterAChoiceAndAContextMenuPopsUp()
        {
            CommandBar bar = new CommandBar();
            bar.Bounds = new Rectangle(0, 0, 640, 60);
            string chosen = null;
            MainMenu menu = new MainMenu();
            MenuItem view = new MenuItem("View");
            foreach (string name in new[] { "Details", "Large icons", "Sort" })
            {
                MenuItem item = new MenuItem(name);
                item.Click += delegate { chosen = name; };
                view.MenuItems.Add(item);
            }
            // Sort, the third row, is disabled, so releasing on it must choose nothing.
            view.MenuItems[2].Enabled = false;
            MenuItem help = new MenuItem("Help");
            help.Click += delegate { chosen = "Help"; };
            menu.MenuItems.Add(view);
            menu.MenuItems.Add(help);
            bar.Menu = menu;
            using (Host(bar))
            {
                Paint(bar);
                // The x value is the View entry's width plus 5, which lands on Help; Help has no
                // items, so the tap fires its Click directly.
                Tap(bar, new Point(view.Width + 5, 30));
                Assert.Equal("Help", chosen);

                // Pressed on a row and released on a disabled one: nothing is chosen, the menu closes.
                Tap(bar, new Point(5, 30));
                Form popUp = OpenMenu();
                // The row height of the open menu; rows are hit-tested at row / 2, row + row / 2
                // and so on, so a 30-pixel row gives 15, 45 and 75.
                int row = Ui.Get<int>(popUp, "_menuHeight");
                Mouse(popUp, new Point(10, row / 2), "OnMouseDown");
                // The press is on Details and the release is on the disabled Sort row.
                Mouse(popUp, new Point(10, 2 * row + row / 2), "OnMouseUp");
                // Waits up to ten seconds for the menu to close itself.
                Ui.Until(() => OpenMenu() == null);
                Assert.Null(OpenMenu());
                Assert.Equal("Help", chosen);

                // The first tap after the menu closed itself only ends that state.
                Tap(bar, new Point(5, 30));
                // The second tap opens the View menu again.
                Tap(bar, new Point(5, 30));
                popUp = OpenMenu();
                Assert.NotNull(popUp);
                // The middle of the second row is Large icons.
                Tap(popUp, new Point(10, row + row / 2));
                Assert.Equal("Large icons", chosen);
                Ui.Until(() => OpenMenu() == null);
                Assert.Null(OpenMenu());

                DRAVEVIO.Robotics.Tps.Windows.Forms.ContextMenu context = new DRAVEVIO.Robotics.Tps.Windows.Forms.ContextMenu();
                MenuItem copy = new MenuItem("Copy");
                copy.Click += delegate { chosen = "Copy"; };
                context.MenuItems.Add(copy);
                // A context menu shown on the bar at (100, 10), with Copy as its only row.
                context.Show(bar, new Point(100, 10));
                popUp = OpenMenu();
                Assert.NotNull(popUp);
                Tap(popUp, new Point(10, Ui.Get<int>(popUp, "_menuHeight") / 2));
                Assert.Equal("Copy", chosen);

                // A menu wider than its caller starts at the caller's left edge.
                TextBox narrow = new TextBox();
                narrow.Bounds = new Rectangle(200, 0, 80, 40);
                // An 80-pixel-wide text box at x = 200 in the same window, narrower than the menu
                // shown on it.
                bar.Parent.Controls.Add(narrow);
                context.Show(narrow, new Point(10, 10));
                popUp = OpenMenu();
                Paint(popUp);
                // The popup's left edge matches the caller's left edge in screen coordinates.
                Assert.Equal(narrow.PointToScreen(Point.Empty).X, popUp.Left);
                // Choosing Copy closes this popup, so no menu stays open after the test.
                Tap(popUp, new Point(10, Ui.Get<int>(popUp, "_menuHeight") / 2));
            }
        }

        /// <summary>
        /// A master dialog with an empty command menu, whose protected action and cancel items are
        /// exposed for the test.
        /// </summary>
        private class Dialog : GTPUMasterDialog
        {
            public Dialog()
            {
                Text = "Robots";
                Menu = new MainMenu();
                ActionItemEnabled = true;
                CancelItemEnabled = true;
            }

            public MenuItem Ok { get { return ActionItem; } }
            public MenuItem Cancel { get { return CancelItem; } }
        }

        [Fact]
        public void MasterDialogShowsTitleAndCloses()
        {
            Form form = Host(new Panel());
            using (form)
            {
                Dialog dialog = new Dialog();
                int closed = 0;
                bool veto = true;
                // While veto is true, every close is refused, so the dialog must stay where it is.
                dialog.Closing += (s, e) => e.Cancel = veto;
                dialog.Closed += delegate { closed++; };
                dialog.ShowMe(form);
                Paint(dialog);
                Control title = Ui.Get<Control>(dialog, "_pnlTitle");
                Assert.Equal("Robots", title.Text);
                // The title panel's bottom edge meets the main panel's top edge, and the main
                // panel's bottom edge meets the command bar.
                Assert.Equal(title.Bottom, Ui.Get<Panel>(dialog, "MainPanel").Top);

                CommandBar bar = Ui.Get<CommandBar>(dialog, "_cmdBar");
                Assert.Equal(bar.Top, Ui.Get<Panel>(dialog, "MainPanel").Bottom);
                Assert.Contains(dialog.Ok, bar.Menu.MenuItems.Cast<MenuItem>());
                dialog.Cancel.PerformClick();
                Assert.Same(form, dialog.Parent);
                // With the close vetoed, Cancel leaves the dialog parented to the form and Closed
                // is not raised.
                Assert.Equal(0, closed);

                veto = false;
                dialog.Ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Null(dialog.Parent);
                // Once the veto is lifted, Ok sets DialogResult.OK, removes the dialog from its
                // parent and raises Closed exactly once.
                Assert.Equal(1, closed);
            }
        }

        [Fact]
        public void PadPanelClicksOnlyAKeyPressedInTheSameGesture()
        {
            // The pad is not hosted in a window; its mouse handlers are called directly.
            PadPanel pad = new PadPanel();
            pad.Bounds = new Rectangle(0, 0, 200, 100);
            DRAVEVIO.Robotics.Tps.Windows.Forms.PadButton key = new DRAVEVIO.Robotics.Tps.Windows.Forms.PadButton();
            key.Bounds = new Rectangle(0, 0, 50, 50);
            pad.Buttons.Add(key);
            int clicks = 0;
            pad.ButtonClicked += delegate { clicks++; };
            // (10, 10) lies inside the 50x50 key, so the press and release together make one
            // click.
            Tap(pad, new Point(10, 10));
            Assert.Equal(1, clicks);
            Mouse(pad, new Point(150, 80), "OnMouseDown");
            // The press at (150, 80) misses the key and the release lands on it, so the count must
            // stay at 1.
            Mouse(pad, new Point(10, 10), "OnMouseUp");
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void FailAndAssertReportAndRethrownExceptionsKeepTheirMessage()
        {
            // A result of 0 means the Fail call and the Assert call each opened a form, and the
            // answer closed it.
            Assert.Equal(0, Ui.Run(() => DRAVEVIO.Robotics.Diagnostics.Debug.Fail("Disk full"), Answer.On<Form>(f => f.Close())));
            Assert.Equal(0, Ui.Run(() => DRAVEVIO.Robotics.Diagnostics.Trace.Assert(false, "Disk full"), Answer.On<Form>(f => f.Close())));

            ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(() =>
                Dcl.ExceptionHelp.ReThrowException("FileSystem.cs", "GetFiles", new ArgumentOutOfRangeException("index", "No such entry")));
            // StartsWith is used because the message of an ArgumentOutOfRangeException also
            // carries the parameter name.
            Assert.StartsWith("No such entry", e.Message);

            Dcl.BannedViews.Add("Jog.TpsViewJog");
            Dcl.BannedViews.Add("Jog.TpsViewJog");
            // Adding the same view twice stores it once, as the private static list shows.
            Assert.Single((ArrayList)typeof(Dcl.BannedViews).GetField("_bannedViews", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void PendantFiguresAndMessageLog()
        {
            DRAVEVIO.Robotics.Diagnostics.CapacityInfo memory = DRAVEVIO.Robotics.Diagnostics.FlexPendant.GetMemoryInfo();
            DRAVEVIO.Robotics.Diagnostics.CapacityInfo disk = DRAVEVIO.Robotics.Diagnostics.FlexPendant.GetDiskInfo();
            foreach (DRAVEVIO.Robotics.Diagnostics.CapacityInfo info in new[] { memory, disk })
            {
                Assert.True(info.TotalCapacity > 0);
                // For both memory and disk, the total must be positive and equal used plus
                // available.
                Assert.Equal(info.TotalCapacity, info.UsedCapacity + info.AvailableCapacity);
            }

            int changes = 0;
            object owner = new object();
            EventHandler changed = delegate { changes++; };
            Dcl.FPLog.AddChangeEventEventHandler(owner, changed);
            Dcl.FPLog.Clear();
            Dcl.FPLog.Add(new Dcl.FPLogMsg { Title = "Disk full" });
            Assert.Equal(1, Dcl.FPLog.Count);
            Assert.Equal("Disk full", Dcl.FPLog.Get(0).Title);
            // The handler is registered under an owner object, and two changes are expected across
            // Clear and Add.
            Assert.Equal(2, changes);
            // Removing the handler keeps it from counting changes to the static log in later
            // tests.
            Dcl.FPLog.RemoveChangeEventEventHandler(owner, changed);
        }
    }
}
