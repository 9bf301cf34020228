using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace cad.Tests
{
    /// <summary>Closes or drives the modal forms that open while an action runs, from Application.Idle.</summary>
    static class Dialogs
    {
        /// <summary>Runs action; each modal form that opens is handed once to drive.</summary>
        public static void Drive(Action action, Action<Form> drive)
        {
            var handled = new System.Collections.Generic.HashSet<Form>();
            EventHandler idle = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && handled.Add(f)).ToList()) drive(f);
            };
            Application.Idle += idle;
            try { action(); }
            finally { Application.Idle -= idle; }
        }

        public static void CloseAll(Action action) { Drive(action, f => f.Close()); }

        /// <summary>Types the path into a file dialog's name box and accepts it.</summary>
        public static void ChooseFile(Form f, string path)
        {
            Func<Control, IEnumerable<Control>> all = null;
            all = c => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(all));
            all(f).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ((Button)f.AcceptButton).PerformClick();
        }
    }
}
