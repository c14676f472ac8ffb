/*
 * A small progress window that a caller drives by setting `ProgressMaximum` and `ProgressValue`
 * and polling `Cancelled`. The Cancel button, also triggered by Esc through `CancelButton`, sets
 * the cancellation flag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO.Compression;
using System.Security;

namespace ZenviNia.dialogs
{
    public class Progress : Form
    {
        public Progress()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Set once and never cleared, so `Cancelled` stays true for the rest of this form's life.
        /// </summary>
        bool bool_CancelButtonClicked = false;
        private void OnCancelButtonClick(System.Object sender, System.EventArgs e)
        {
            bool_CancelButtonClicked = true;
        }

        internal bool Cancelled{get{return bool_CancelButtonClicked;}}
        internal int ProgressMaximum{set{progressBar1.Maximum = value;}}
        /// <summary>
        /// `ProgressBar` throws `ArgumentOutOfRangeException` for values outside
        /// `Minimum`..`Maximum`; for example, with `Maximum` 10, setting 11 throws, so set
        /// `ProgressMaximum` first.
        /// </summary>
        internal int ProgressValue{set{progressBar1.Value = value;}}
        
        protected override void Dispose(bool disposing)
        {
            if (disposing  && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonCancel;

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.progressBar1.Location = new System.Drawing.Point(3, 3);
            this.progressBar1.Name = "progressBar";
            this.progressBar1.Size = new System.Drawing.Size(308, 23);
            this.progressBar1.TabIndex = 0;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(225, 32);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.CancelButton = this.buttonCancel;
            this.buttonCancel.Click += OnCancelButtonClick;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 58);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ProgressForm";
            this.Text = "ZenviNia Progress";
            this.ResumeLayout(false);
        }
    }
}
