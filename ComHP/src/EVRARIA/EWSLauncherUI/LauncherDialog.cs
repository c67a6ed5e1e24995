/*
 * Builds the shared frame of the launcher dialogs: the constructor applies the culture and fixed
 * window settings and docks a button strip at the bottom; subclasses then add their controls, with
 * AddButton putting buttons into that strip and ShowMessage adding a filling message label with an
 * OK button.
 */
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Com.HP.EVRARIA.EWSLauncherUI
{
    /// <summary>
    /// Base of the launcher's dialogs: a fixed dialog, in the given culture where one is given.
    /// </summary>
    public class LauncherDialog : Form
    {
        private readonly FlowLayoutPanel m_buttons;

        protected LauncherDialog(string culture)
        {
            // With a null or empty culture, the thread's UI culture and the form's left-to-right
            // layout stay as they were; an unknown culture name makes the CultureInfo constructor
            // throw.
            if (!string.IsNullOrEmpty(culture))
            {
                CultureInfo cultureInfo = new CultureInfo(culture);
                // This is set on the current thread, so it stays in effect after the dialog
                // closes.
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                RightToLeft = cultureInfo.TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
                RightToLeftLayout = cultureInfo.TextInfo.IsRightToLeft;
            }
            Text = "Printer web page";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            ClientSize = new Size(460, 160);
            Padding = new Padding(12);

            // Right-to-left flow puts the first button added at the right edge of the strip.
            m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            Controls.Add(m_buttons);
        }

        protected Button AddButton(string text, DialogResult result)
        {
            Button button = new Button { Text = text, DialogResult = result, Width = 90 };
            m_buttons.Controls.Add(button);
            return button;
        }

        /// <summary>A dialog that shows a message and an OK button.</summary>
        protected void ShowMessage(string message)
        {
            Label label = new Label { Text = message, Dock = DockStyle.Fill };
            Controls.Add(label);
            // BringToFront makes the Fill label dock last, so it takes only the space left above
            // the bottom button strip.
            label.BringToFront();
            AcceptButton = AddButton("OK", DialogResult.OK);
        }
    }
}
