using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CardProduction.Tests
{
    /// <summary>
    /// Answers the modal dialogs (message boxes and the program's own dialogs) that a test's call
    /// opens on the calling thread, and records what each of them said.
    /// </summary>
    public sealed class DialogWatcher : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly Func<Form, DialogResult?> answer;

        public List<string> Texts { get; } = new List<string>();

        public DialogWatcher(DialogResult answer = DialogResult.OK) : this(f => answer) { }

        /// <param name="answer">The result to close a dialog with; null leaves it open for now.</param>
        public DialogWatcher(Func<Form, DialogResult?> answer)
        {
            this.answer = answer;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    DialogResult? result = answer(f);
                    if (result == null) continue;
                    Texts.Add(TextOf(f));
                    f.DialogResult = result.Value;
                    f.Close();
                }
            };
            timer.Start();
        }

        public static string TextOf(Form f)
        {
            FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return message != null ? f.Text + ": " + message.GetValue(f) : f.Text;
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
