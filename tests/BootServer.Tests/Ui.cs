using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    /// <summary>
    /// Drives the program's forms on the test thread: answers the dialogs an action opens, in
    /// order, as an operator would, and reads the forms' controls.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Runs action while a timer answers each dialog it opens: every answer waits for a new
        /// visible form of its type. Returns the answers not used.
        /// </summary>
        public static int Run(Action action, params Answer[] answers)
        {
            Queue<Answer> queue = new Queue<Answer>(answers);
            HashSet<Form> seen = new HashSet<Form>();
            Exception failure = null;
            foreach (Form f in Application.OpenForms) seen.Add(f);
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    if (queue.Count == 0) return;
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.Visible && !seen.Contains(f) && queue.Peek().Type.IsInstanceOfType(f))
                        {
                            seen.Add(f);
                            // Run from the message loop, not the tick: the timer does not tick
                            // again until its handler returns, and the answer may open a dialog.
                            Answer answer = queue.Dequeue();
                            f.BeginInvoke(new MethodInvoker(() =>
                            {
                                try { answer.Act(f); }
                                catch (Exception e) { failure = failure ?? e; f.DialogResult = DialogResult.Abort; }
                            }));
                            return;
                        }
                    }
                };
                timer.Start();
                action();
            }
            if (failure != null) throw new Exception("A dialog's answer failed", failure);
            return queue.Count;
        }

        /// <summary>Lets the message loop run until done() holds, for at most a few seconds.</summary>
        public static void Until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public static T Get<T>(object owner, string field)
        {
            Type type = owner.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null) type = type.BaseType;
            return (T)type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Taps a control with the mouse, as the pendant's touch screen does.</summary>
        public static void Tap(Control c)
        {
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (int msg in new[] { 0x0201, 0x0202 })
                wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)(msg == 0x0201 ? 1 : 0), (IntPtr)0x00050005) });
        }

        public static void Click(object owner, string field)
        {
            Control c = Get<Control>(owner, field);
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
        }
    }

    internal class Answer
    {
        public Type Type;
        public Action<Form> Act;

        public static Answer On<T>(Action<T> act) where T : Form
        {
            return new Answer { Type = typeof(T), Act = f => act((T)f) };
        }

        /// <summary>Taps a button of the dialog.</summary>
        public static Answer Tap<T>(string button) where T : Form
        {
            return On<T>(f => Ui.Click(f, button));
        }
    }
}
