using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Northcon.Tests
{
    /// <summary>
    /// Answers the message boxes and windows that the program opens while a test drives it: a
    /// timer started before the call ticks inside their message loops.
    /// </summary>
    public class Dialogs
    {
        /// <summary>The texts of the message boxes answered, in order.</summary>
        public readonly List<string> Messages = new List<string>();

        /// <summary>The button pressed in each message box: "OK", "Yes" or "No".</summary>
        public string Button = "OK";

        /// <summary>Called for every other open form at each tick.</summary>
        public Action<Form> OnForm;

        public static Dialogs Run(Action action, string button = "OK", Action<Form> onForm = null)
        {
            Dialogs dialogs = new Dialogs { Button = button, OnForm = onForm };
            Timer timer = new Timer { Interval = 100 };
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
            return dialogs;
        }

        private void Tick()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Type type = form.GetType();
                    Messages.Add((string)type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    Button[] buttons = (Button[])type.GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    buttons.First(b => b != null && b.Text.Replace("&", "") == Button).PerformClick();
                }
                else
                {
                    OnForm?.Invoke(form);
                }
            }
        }

        /// <summary>Finds a control of a form by name, at any depth.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
