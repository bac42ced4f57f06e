using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Northcon.Tests
{
    /// <summary>
    /// Drives the windows that the program opens while a test runs it: a timer started before the
    /// call ticks inside their message loops. Message boxes are answered; each step runs on the
    /// topmost other window once it is shown, and when the steps are done the windows are closed.
    /// </summary>
    public class Dialogs
    {
        /// <summary>The texts of the message boxes answered, in order.</summary>
        public readonly List<string> Messages = new List<string>();

        /// <summary>The button pressed in each message box: "OK", "Yes" or "No".</summary>
        public string Button = "OK";

        private readonly Queue<Action<Form>> m_steps = new Queue<Action<Form>>();
        private readonly HashSet<Form> m_busy = new HashSet<Form>();
        private Exception m_error;

        /// <summary>The run in progress, for its steps.</summary>
        public static Dialogs Current;

        public static Dialogs Run(Action action, params Action<Form>[] steps)
        {
            Dialogs dialogs = Current = new Dialogs();
            foreach (Action<Form> step in steps)
                dialogs.m_steps.Enqueue(step);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => dialogs.Tick();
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
            if (dialogs.m_error != null)
                ExceptionDispatchInfo.Capture(dialogs.m_error).Throw();
            return dialogs;
        }

        private void Tick()
        {
            List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
            Form box = forms.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box != null)
            {
                Type type = box.GetType();
                Messages.Add((string)type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                Button[] buttons = ((Button[])type.GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)).Where(b => b != null).ToArray();
                (buttons.FirstOrDefault(b => b.Text.Replace("&", "") == Button) ?? buttons[0]).PerformClick();
                return;
            }
            Form top = forms.LastOrDefault();
            if (top == null || m_busy.Contains(top))
                return;
            m_busy.Add(top);
            // The step runs from the window's message loop, not inside this tick: Mono fires no
            // timer again while its tick runs, so a message box that a step opens is answered.
            top.BeginInvoke(new Action(() => Step(top)));
        }

        private void Step(Form top)
        {
            try
            {
                if (m_steps.Count > 0)
                    m_steps.Dequeue()(top);
                else
                    top.Close();
            }
            catch (Exception ex)
            {
                m_error = m_error ?? ex;
                m_steps.Clear();
                Button = "No";
                top.Close();
            }
            finally
            {
                m_busy.Remove(top);
            }
        }

        /// <summary>All the controls of a form, at any depth.</summary>
        public static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>Finds a control of a form by name, at any depth.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
