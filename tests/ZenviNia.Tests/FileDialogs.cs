using System;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Answers the next file dialog the code shows, as a user would: types the file name and presses
/// the accept button, or presses Cancel when no name is given.
/// </summary>
static class FileDialogs
{
    public static T Answer<T>(string fileName, Func<T> run)
    {
        Timer timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm"));
            if (dialog == null)
                return;
            timer.Stop();
            if (fileName == null)
                dialog.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
            else
            {
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                ((Button)dialog.AcceptButton).PerformClick();
            }
        };
        timer.Start();
        try { return run(); }
        finally { timer.Dispose(); }
    }
}
