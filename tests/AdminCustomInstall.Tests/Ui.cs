using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// Drives the program's windows as a user does: controls by name, message boxes answered.
    /// </summary>
    internal static class Ui
    {
        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The text of the form's message box, textBoxMsg.
        /// </summary>
        public static string Message(Control form) => Find<TextBox>(form, "textBoxMsg").Text;

        /// <summary>
        /// Presses the button with this text on the next message box that opens, and returns a
        /// function that gives the box's text once it has been answered.
        /// </summary>
        public static Func<string> AnswerMessageBox(string button)
        {
            string text = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null)
                    return;
                timer.Dispose();
                // Mono draws the message itself and keeps it in a field of the box.
                text = string.Join("\n", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)).Prepend(box.Text));
                box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick();
            };
            timer.Start();
            return () => text;
        }
    }
}
