/*
 * Shows a license code derived from two application values and offers buttons that start shell
 * targets or call the license helper's store methods. The constructor builds the controls only
 * when `LicenseHelper.Instance.hasKey()` is true. When it is, the constructor computes the code
 * once and caches it in `LicenseKey` and the text box. The launch handler reuses that cached code,
 * or recomputes it if the cache is empty. The form shows this code before any button is used.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenviNia.Forms
{
    public class requestLicense : Form
    {
        private IContainer components;
        /// <summary>
        /// Holds the same code as `LicenseKey` after construction, and users can edit it, but
        /// `LicenseKey` is not updated from later edits.
        /// </summary>
        internal TextBox LicenseTextBox;
        private Button buttonLaunch;
        private Button buttonFreeAppStore;
        private Button buttonLimitedAppStore;
        private Label label2;
        private Button buttonEmail;
        internal string LicenseKey = "";

        /// <summary>
        /// When `hasKey` returns false, the constructor returns before `InitializeComponent`, so no
        /// controls are created, the control fields stay null and `LicenseKey` stays "".
        /// </summary>
        public requestLicense()
        {
            if (!LicenseHelper.Instance.hasKey())
                return;
            InitializeComponent();
            // Only the label text changes on macOS; `getCode` still runs on the next line and
            // fills the box.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                label2.Text = "Code unable to be retrieved due to unusual operating system";
            // The chained assignment stores one `getCode` result in both the field and the box, so
            // they start identical.
            LicenseKey = LicenseTextBox.Text = LicenseHelper.getCode(AppInfo.akey, AppInfo.pkey);
        }

        private void OnLimited2Click(Object sender, System.EventArgs e)
        {

        }

        private void OnCancelButtonClick(Object sender, System.EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Any exception thrown while computing the code or starting the process is caught and
        /// dropped, so the user sees no error.
        /// </summary>
        private void OnLaunchButtonClick(Object sender, System.EventArgs e)
        {
            try
            {
                Process process = new Process();
                string sCommand = "";
                // The code is recomputed only when the cached value is null or empty, and the
                // result refreshes both the field and the box.
                if (String.IsNullOrEmpty(LicenseKey))
                    LicenseKey = LicenseTextBox.Text = LicenseHelper.getCode(AppInfo.akey, AppInfo.pkey);
                sCommand = sCommand + " -cpu " + LicenseKey;
                process.StartInfo.FileName = sCommand;
                process.Start();
            }
            catch (Exception) { }
        }

        private void OnFreeAppStoreButtonClick(object sender, EventArgs e) { LicenseHelper.Instance.openFreeAppStore(); }
        private void OnLimitedAppStoreButtonClick(object sender, EventArgs e){ LicenseHelper.Instance.openLimitedAppStore(); }

        private void OnOKButtonClick(Object sender, System.EventArgs e)
        {
            Close();

        }

        /// <summary>
        /// `UseShellExecute` hands the looked-up string to the shell, which opens it with its
        /// registered handler instead of running it as an executable.
        /// </summary>
        private void OnEmailClick(object sender, EventArgs e)
        {
                    ProcessStartInfo sInfo = new ProcessStartInfo(StringResources.LookupString(23367)) { UseShellExecute = true };
                    Process.Start(sInfo);
        }
        private void OnRequestClick(object sender, EventArgs e)
        {
            // The target is built in a fixed order: looked-up prefix, then separator, then a body
            // of akey, separator and pkey, then a looked-up suffix.
            string email = StringResources.LookupString(23337), body = "";
            body = body + AppInfo.akey + StringResources.LookupString(21743) + AppInfo.pkey;
            ProcessStartInfo sInfo = new ProcessStartInfo(email + StringResources.LookupString(21741) + body + StringResources.LookupString(21735)) { UseShellExecute = true };
            Process.Start(sInfo);
        }

        /// <summary>
        /// Releases the designer component container, if one was created, before the base form
        /// cleans up its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(requestLicense));
            this.LicenseTextBox = new TextBox();
            this.buttonLaunch = new Button();
            this.buttonFreeAppStore = new Button();
            this.buttonLimitedAppStore = new Button();
            this.label2 = new Label();
            this.buttonEmail = new Button();
            this.SuspendLayout();
            this.LicenseTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.LicenseTextBox.Location = new Point(13, 94);
            this.LicenseTextBox.Margin = new Padding(4);
            this.LicenseTextBox.Multiline = true;
            this.LicenseTextBox.Name = StringResources.LookupString(20640);
            this.LicenseTextBox.ScrollBars = ScrollBars.Vertical;
            this.LicenseTextBox.Size = new Size(1052, 489);
            this.LicenseTextBox.TabIndex = 1;
            this.buttonLaunch.Location = new Point(4, 15);
            this.buttonLaunch.Margin = new Padding(4);
            this.buttonLaunch.Name = StringResources.LookupString(20544);
            this.buttonLaunch.Size = new Size(356, 33);
            this.buttonLaunch.TabIndex = 2;
            this.buttonLaunch.Text = StringResources.LookupString(20784);
            this.buttonLaunch.UseVisualStyleBackColor = true;
            this.buttonLaunch.Click += new EventHandler(OnLaunchButtonClick);
            this.buttonFreeAppStore.Location = new Point(601, 15);
            this.buttonFreeAppStore.Margin = new Padding(4);
            this.buttonFreeAppStore.Name = StringResources.LookupString(21188);
            this.buttonFreeAppStore.Size = new Size(228, 33);
            this.buttonFreeAppStore.TabIndex = 4;
            this.buttonFreeAppStore.Text = StringResources.LookupString(19511);
            this.buttonFreeAppStore.UseVisualStyleBackColor = true;
            this.buttonFreeAppStore.Click += new EventHandler(OnFreeAppStoreButtonClick);
            this.buttonLimitedAppStore.Location = new Point(837, 15);
            this.buttonLimitedAppStore.Margin = new Padding(4);
            this.buttonLimitedAppStore.Name = StringResources.LookupString(19488);
            this.buttonLimitedAppStore.Size = new Size(197, 33);
            this.buttonLimitedAppStore.TabIndex = 5;
            this.buttonLimitedAppStore.Text = StringResources.LookupString(19928);
            this.buttonLimitedAppStore.UseVisualStyleBackColor = true;
            this.buttonLimitedAppStore.Click += new EventHandler(OnLimitedAppStoreButtonClick);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(16, 63);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = StringResources.LookupString(19911);
            this.label2.Size = new Size(798, 17);
            this.label2.TabIndex = 7;
            this.label2.Text = StringResources.LookupString(19960);
            this.buttonEmail.Location = new Point(368, 15);
            this.buttonEmail.Margin = new Padding(4);
            this.buttonEmail.Name = StringResources.LookupString(19777);
            this.buttonEmail.Size = new Size(225, 33);
            this.buttonEmail.TabIndex = 8;
            this.buttonEmail.Text = StringResources.LookupString(19827);
            this.buttonEmail.UseVisualStyleBackColor = true;
            this.buttonEmail.Click += new EventHandler(OnEmailClick);
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1078, 597);
            this.Controls.Add(this.buttonEmail);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonLimitedAppStore);
            this.Controls.Add(this.buttonFreeAppStore);
            this.Controls.Add(this.buttonLaunch);
            this.Controls.Add(this.LicenseTextBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject(StringResources.LookupString(19763));
            this.Margin = new Padding(4);
            this.Name = StringResources.LookupString(19171);
            this.Text = StringResources.LookupString(19081);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
