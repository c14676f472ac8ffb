/*
 * Shows a modal dialog with licence text read from a file beside the executing assembly, and
 * returns true only when the user ticks the acceptance box and presses Accept. Accept starts
 * disabled, and the checkbox handler enables it. Cancel, or closing the window any other way,
 * returns false.
 */
using System;
using System.Linq;
using System.IO;

using Eto.Drawing;
using Eto.Forms;

namespace ZenviNia.Forms
{
  internal class EulaForm : Dialog<bool>
  {
    public EulaForm()
    {
      Padding = new Padding(5);
      // Default result, so closing the window without using either button yields false.
      Result = false;
      Title = "ZenviNia EULA";
      Height = 600; Width = 1000;
      WindowStyle = WindowStyle.Default;
      Padding p = new Padding(5, 10, 5, 5);
      Size s = new Size(5, 5);

      Button b = new Button() { Text = "Accept" };
      DefaultButton = b;
      DefaultButton.Click += (sender, e) => Close(true);
      // Stays disabled until Cb_CheckedChanged sees the box ticked.
      DefaultButton.Enabled = false;

      Button bCancel = new Button() { Text = "Cancel" };
      AbortButton = bCancel;
      AbortButton.Click += (sender, e) => Close(false);

      // This placeholder stays if the file below cannot be read.
      TextArea ta = new TextArea()
      {
        ReadOnly=true,
        Text = "EULA not found, please review from https://eula.example/view"
      };
      // Any failure to find or read the EULA file next to the assembly is swallowed, which leaves
      // the placeholder text in place.
      try
      {
        string strdir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        strdir = System.IO.Path.Combine(strdir, "ZenviNia Pty Ltd EULA.txt");
        ta.Text = System.IO.File.ReadAllText(strdir);
      }
      catch (Exception ) { }

      TableLayout tl = new TableLayout() { Padding = p, Spacing = s,
        Rows = { new TableRow(ta) }
      };

      CheckBox Cb = new CheckBox() { Text = "I accept the terms in the License Agreement", Checked = false };
      Cb.CheckedChanged += Cb_CheckedChanged;

      p = new Padding(5, 10, 5, 5);
      TableLayout buttontl = new TableLayout() { Padding = p, Spacing = s,
        Rows = { new TableRow(DefaultButton,AbortButton,Cb )}
      };

      // The button row sits above the text area.
      Content = new TableLayout()
      {
        Padding = new Padding(5),
        Spacing = new Size(5, 5),
        Rows={new TableRow(buttontl),new TableRow(tl)}
      };      
    }

    private void Cb_CheckedChanged(object sender, EventArgs e)
    {
      CheckBox cb = sender as CheckBox;
      if (cb != null)
      {
        // Checked is a nullable bool, so comparing it with true treats an indeterminate state as
        // unchecked.
        DefaultButton.Enabled = cb.Checked == true;
      }
    }
  }
}
