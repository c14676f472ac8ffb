/*
 * Shows a modal license agreement dialog that returns true only when the user accepts. The
 * agreement text is read from a file beside the running assembly. The Accept button stays disabled
 * until the acceptance checkbox is ticked, so Close(true) can only follow that tick. The layout
 * puts the button row above the read-only text.
 */
using System;
using System.Reflection;
using System.IO;
using Eto.Drawing;
using Eto.Forms;

namespace ZenviNia.Forms
{
    class EulaForm : Dialog<bool>
    {
        public EulaForm()
        {
            this.Padding = new Padding(5);
            // Starting at false means any close not made through Accept, such as the window's
            // close box, yields false.
            this.Result = false;
            this.Title = "ZenviNia EULA";
            this.Height = 600;
            this.Width = 1000;
            this.WindowStyle = WindowStyle.Default;
            Padding padValue = new Padding(5, 10, 5, 5);
            Size spcValue = new Size(5, 5);
            this.DefaultButton = new Button { Text = "Accept" };
            this.DefaultButton.Click += (sender, e) => Close(true);
            // Stays disabled until Cb_CheckedChanged sees the checkbox ticked.
            this.DefaultButton.Enabled = false;
            this.AbortButton = new Button { Text = "Cancel" };
            this.AbortButton.Click += (sender, e) => Close(false);

            TextArea rtfView = new TextArea()
            { ReadOnly = true,
                Text = "EULA not found, please review from https://docs.example/eula" };
            // A missing or unreadable file throws here; the exception is swallowed and the
            // fallback text set above stays in the view.
            try
            {
                string name = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(name, "ZenviNia Pty Ltd EULA.txt");
                rtfView.Text = System.IO.File.ReadAllText(path);
            }
            catch (Exception) { }
            
             var layoutText = new TableLayout
             { Padding = padValue,
                    Spacing = spcValue,
                    Rows =
                      {
                          new TableRow(rtfView)
                      }
             };

            CheckBox cb = new CheckBox
            { Text = "I accept the terms in the License Agreement", Checked = false };
            cb.CheckedChanged += Cb_CheckedChanged;

            var buttons = new TableLayout
            { Padding = padValue,
                    Spacing = spcValue,
                    Rows =
                      {
                          new TableRow(this.DefaultButton, this.AbortButton, cb)
                      }
            };

            // The outer table stacks two rows: the buttons and checkbox first, then the agreement
            // text.
            this.Content = new TableLayout
            { Padding = new Padding(5),
                    Spacing = new Size(5, 5),
                    Rows =
                      {
                    new TableRow(buttons),
                    new TableRow(layoutText)
                      }
            };
        }

        private void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox cb)
            {
                // Checked is a nullable bool; this handler only ever enables Accept and nothing
                // here disables it again when the box is cleared.
                if (cb.Checked.Value)
                    this.DefaultButton.Enabled = true;
            }
        }
    }
}
