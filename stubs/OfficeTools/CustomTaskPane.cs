// Stand-in for VSTO's CustomTaskPane (Microsoft.Office.Tools): no Office window to dock into here,
// so the pane is a plain window holding the add-in's control.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane : IDisposable
    {
        private readonly Form _window;

        public CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            _window = new Form { Text = title, Width = 320, Height = 640 };
            control.Dock = DockStyle.Fill;
            _window.Controls.Add(control);
        }

        public UserControl Control { get; private set; }
        public bool Visible { get { return _window.Visible; } set { _window.Visible = value; } }

        public void Dispose()
        {
            _window.Dispose();
        }
    }
}
