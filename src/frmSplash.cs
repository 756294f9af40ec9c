/*
 * A borderless, centred splash window that shows the program name and the running product version
 * until its timer first ticks.
 */
namespace readerdiag
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Shown modally by frmMain_Load before the main window appears. It closes itself after two
    /// seconds.
    /// </summary>
    public class frmSplash : Form
    {
        private IContainer components;

        public frmSplash()
        {
            this.InitializeComponent();
        }

        private void frmSplash_Load(object sender, EventArgs e)
        {
            // Replaces the designer's fixed version text, so the label follows the assembly's
            // product version.
            this.lblVersion.Text = "Version " + Application.ProductVersion.ToString();
            // The timer starts only once the form has loaded, so the interval is counted from when
            // the splash appears.
            this.timerClose.Enabled = true;
        }

        private void timerClose_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps it from ticking again while the form closes.
            this.timerClose.Enabled = false;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.timerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.Location = new System.Drawing.Point(60, 50);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(241, 19);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "PC/SC Reader Diagnostic Tool";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(60, 80);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(77, 17);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "Ver 1.0.2.0";
            // 
            // timerClose
            // 
            this.timerClose.Interval = 2000;
            this.timerClose.Tick += new System.EventHandler(this.timerClose_Tick);
            // 
            // frmSplash
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(360, 150);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PC/SC Reader Diagnostic Tool";
            this.Load += new System.EventHandler(this.frmSplash_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label lblName;
        private Label lblVersion;
        private Timer timerClose;
    }
}
