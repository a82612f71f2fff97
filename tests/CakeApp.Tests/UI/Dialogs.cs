namespace Com.Norritor.Cake.CakeApp.Tests.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Drives windows as a person would: answers a modal dialog once it is on screen (its modal
    /// loop keeps the timer running), and reaches a window's parts by their names.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Runs the answer on the first shown form whose type is T, or whose type is named so
        /// when T is Form (Mono's message box type is not public).
        /// </summary>
        public static void Answer<T>(Action<T> answer, string typeName = null) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (typeName == null || x.GetType().Name == typeName));
                if (form != null)
                {
                    timer.Dispose();
                    answer(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Closes the next message box with the given answer and keeps its caption.
        /// </summary>
        public static Func<string> AnswerMessageBox(DialogResult result)
        {
            string text = null;
            Answer<Form>(x => { text = x.Text; x.DialogResult = result; }, "MessageBoxForm");
            return () => text;
        }

        /// <summary>
        /// Types keys, written as for SendKeys, into the control through the keyboard of Mono's
        /// X11 driver. SendKeys itself types into the window the window manager made active, and
        /// a bare X server has none.
        /// </summary>
        public static void Press(Control control, string keys)
        {
            typeof(SendKeys).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
            var queue = (Queue)typeof(SendKeys).GetField("keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendInput", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { control.Handle, queue });
            queue.Clear();
            Application.DoEvents();
        }

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static ToolStripMenuItem Menu(Form form, string name)
        {
            IEnumerable<ToolStripMenuItem> All(ToolStripItemCollection items) =>
                items.OfType<ToolStripMenuItem>().SelectMany(x => new[] { x }.Concat(All(x.DropDownItems)));
            return All(form.MainMenuStrip.Items).Single(x => x.Name == name);
        }

        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static object Call(object owner, string name, params object[] arguments) =>
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
    }
}
