/*
 * Shows a fixed, topmost progress dialog with no control box or taskbar entry while families are
 * copied. The caller sets the range with Begin, then updates the family name and the status text
 * with a progress value as work proceeds, and finishes with CloseForm.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Connectivity.Library.Client.ContentCenter.Browse
{
	public class CopyToProgressBarForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Label m_ProgressLabel;
        private System.Windows.Forms.Label m_FamilyNameLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public CopyToProgressBarForm()
		{
			InitializeComponent();
		}
 
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyToProgressBarForm));
            this.m_ProgressLabel = new System.Windows.Forms.Label();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_FamilyNameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_ProgressLabel
            // 
            resources.ApplyResources(this.m_ProgressLabel, "m_ProgressLabel");
            this.m_ProgressLabel.Name = "m_ProgressLabel";
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            // 
            // m_FamilyNameLabel
            // 
            resources.ApplyResources(this.m_FamilyNameLabel, "m_FamilyNameLabel");
            this.m_FamilyNameLabel.Name = "m_FamilyNameLabel";

            // 
            // CopyToProgressBarForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.m_FamilyNameLabel);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_ProgressLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CopyToProgressBarForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);

		}
		#endregion

        public void Begin(int iMin, int iMax)
        {
            m_progressBar.Minimum = iMin;
            m_progressBar.Maximum = iMax;
        }

        public void SetFamilyName(string strFamilyName)
        {
            m_FamilyNameLabel.Text = strFamilyName;
            // Update repaints the label at once, so new text shows even while the calling thread
            // is busy and not processing paint messages.
            m_FamilyNameLabel.Update();
        }

        public void SetProgressStatus(string strText, int iValue)
        {
            m_ProgressLabel.Text = strText;
            m_ProgressLabel.Update();
            // A value outside 0 to Maximum hides the bar, so passing -1 shows the text only. After
            // Begin(0, 10), a value of 4 shows the bar at 4. ProgressBar rejects values below
            // Minimum, so callers must pass either a negative value or one from Minimum up.
            if ((iValue >= 0) && (iValue <= m_progressBar.Maximum))
            {
                m_progressBar.Visible = true;
                m_progressBar.Value = iValue;
            }
            else
            {
                m_progressBar.Visible = false;
            }
        }

        public void CloseForm()
        {
            this.Close();
        }
    }
}
