using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PLCWinForm.Tests
{
    /// <summary>
    /// Answers the modal dialogs that an action opens, as a user would, and records what each
    /// showed: a message box's text, or another dialog's title. Also pumps the message loop.
    /// </summary>
    public static class Modal
    {
        /// <summary>
        /// Runs the action; each new modal dialog gets the next answer in turn (Cancel once the
        /// answers run out). Returns the texts of the dialogs seen, in order.
        /// </summary>
        public static List<string> Run(Action action, params Action<Form>[] answers)
        {
            var seen = new List<string>();
            var handled = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 30 };
            timer.Tick += (s, e) =>
            {
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    Form form = Application.OpenForms[i];
                    if (!form.Modal || !form.Visible || handled.Contains(form)) continue;
                    handled.Add(form);
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(text != null ? (string)text.GetValue(form) : form.Text);
                    // Answered from the form's own message loop, so that a dialog the answer opens
                    // is answered in turn.
                    Action<Form> answer = seen.Count <= answers.Length ? answers[seen.Count - 1] : Reply(DialogResult.Cancel);
                    form.BeginInvoke(new Action(() => answer(form)));
                    break;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return seen;
        }

        /// <summary>Runs the message loop until the condition holds or the time is up; returns the condition.</summary>
        public static bool Pump(Func<bool> until, int maxMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < maxMs)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return until();
        }

        /// <summary>An answer that closes the dialog with the given result.</summary>
        public static Action<Form> Reply(DialogResult result) => form => form.DialogResult = result;

        /// <summary>Raises a mouse event ("OnMouseDown", ...) on the control as its window would.</summary>
        public static void Mouse(Control c, string what, MouseButtons b, int x, int y, int delta = 0) =>
            typeof(Control).GetMethod(what, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new MouseEventArgs(b, 1, x, y, delta) });

        /// <summary>The first control of that name and type on the form.</summary>
        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];
    }
}
