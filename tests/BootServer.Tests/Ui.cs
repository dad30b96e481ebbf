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
                            queue.Dequeue().Act(f);
                            return;
                        }
                    }
                };
                timer.Start();
                action();
            }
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
