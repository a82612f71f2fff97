namespace Com.Norritor.Cake.CakeApp.Tests.UI
{
    using System;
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
        /// Closes the next message box with the given answer and keeps its text.
        /// </summary>
        public static Func<string> AnswerMessageBox(DialogResult result)
        {
            string text = null;
            Answer<Form>(x => { text = string.Join(" ", x.Controls.Cast<Control>().Select(c => c.Text)); x.DialogResult = result; }, "MessageBoxForm");
            return () => text;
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
