/*
 * Shows a fixed-size choice dialog and records which of four responses the user picked. The
 * constructor sets a default response, builds the controls from localized resources and then
 * applies the host font. Each button handler stores its own response and closes the form, and the
 * caller reads that response through GetResult after the form has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.Library.Common.Windows;

namespace Connectivity.Library.Client.ContentCenter.Browse
{
	public class FamilyReplaceForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button_replace;
		private System.Windows.Forms.Button button_replaceAll;
		private System.Windows.Forms.Button button_skip;
		private System.Windows.Forms.Button button_skipAll;
		private FamilyReplaceForm.Respond m_respond;

		public FamilyReplaceForm()
		{
			// This default stands when the form closes without a button click. It is also the
			// AcceptButton's response, so pressing Enter gives SkipAll as well.
			m_respond = FamilyReplaceForm.Respond.SkipAll;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent, so the host font overrides the fonts loaded from
			// resources.
			FontUtil.SetControlFont(this, Common.ContentCenter.Objects.InvAppWrapper.CurrentFont );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FamilyReplaceForm));
			this.label1 = new System.Windows.Forms.Label();
			this.button_replace = new System.Windows.Forms.Button();
			this.button_replaceAll = new System.Windows.Forms.Button();
			this.button_skip = new System.Windows.Forms.Button();
			this.button_skipAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			((System.Windows.Forms.Control)(this.label1)).AccessibleDescription = resources.GetString("label1.AccessibleDescription");
			((System.Windows.Forms.Control)(this.label1)).AccessibleName = resources.GetString("label1.AccessibleName");
			((System.Windows.Forms.Control)(this.label1)).Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
			((System.Windows.Forms.Control)(this.label1)).AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
			((System.Windows.Forms.Control)(this.label1)).Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
			((System.Windows.Forms.Control)(this.label1)).Enabled = ((bool)(resources.GetObject("label1.Enabled")));
			((System.Windows.Forms.Control)(this.label1)).Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
			((System.Windows.Forms.Control)(this.label1)).Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
			((System.Windows.Forms.Control)(this.label1)).Name = "label1";
			((System.Windows.Forms.Control)(this.label1)).RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
			((System.Windows.Forms.Control)(this.label1)).Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
			((System.Windows.Forms.Control)(this.label1)).TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
			((System.Windows.Forms.Control)(this.label1)).Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
			((System.Windows.Forms.Control)(this.label1)).Visible = ((bool)(resources.GetObject("label1.Visible")));
			// 
			// button_replace
			// 
			((System.Windows.Forms.Control)(this.button_replace)).AccessibleDescription = resources.GetString("button_replace.AccessibleDescription");
			((System.Windows.Forms.Control)(this.button_replace)).AccessibleName = resources.GetString("button_replace.AccessibleName");
			((System.Windows.Forms.Control)(this.button_replace)).Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("button_replace.Anchor")));
			((System.Windows.Forms.Control)(this.button_replace)).BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_replace.BackgroundImage")));
			((System.Windows.Forms.Control)(this.button_replace)).Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("button_replace.Dock")));
			((System.Windows.Forms.Control)(this.button_replace)).Enabled = ((bool)(resources.GetObject("button_replace.Enabled")));
			((System.Windows.Forms.ButtonBase)(this.button_replace)).FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("button_replace.FlatStyle")));
			((System.Windows.Forms.Control)(this.button_replace)).Font = ((System.Drawing.Font)(resources.GetObject("button_replace.Font")));
			((System.Windows.Forms.ButtonBase)(this.button_replace)).Image = ((System.Drawing.Image)(resources.GetObject("button_replace.Image")));
			((System.Windows.Forms.ButtonBase)(this.button_replace)).ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_replace.ImageAlign")));
			((System.Windows.Forms.ButtonBase)(this.button_replace)).ImageIndex = ((int)(resources.GetObject("button_replace.ImageIndex")));
			((System.Windows.Forms.ButtonBase)(this.button_replace)).ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("button_replace.ImeMode")));
			((System.Windows.Forms.Control)(this.button_replace)).Location = ((System.Drawing.Point)(resources.GetObject("button_replace.Location")));
			((System.Windows.Forms.Control)(this.button_replace)).Name = "button_replace";
			((System.Windows.Forms.Control)(this.button_replace)).RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("button_replace.RightToLeft")));
			((System.Windows.Forms.Control)(this.button_replace)).Size = ((System.Drawing.Size)(resources.GetObject("button_replace.Size")));
			((System.Windows.Forms.Control)(this.button_replace)).TabIndex = ((int)(resources.GetObject("button_replace.TabIndex")));
			((System.Windows.Forms.Control)(this.button_replace)).Text = resources.GetString("button_replace.Text");
			((System.Windows.Forms.ButtonBase)(this.button_replace)).TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_replace.TextAlign")));
			((System.Windows.Forms.Control)(this.button_replace)).Visible = ((bool)(resources.GetObject("button_replace.Visible")));
			((System.Windows.Forms.Control)(this.button_replace)).Click += new System.EventHandler(this.button_replace_Click);
			// 
			// button_replaceAll
			// 
			((System.Windows.Forms.Control)(this.button_replaceAll)).AccessibleDescription = resources.GetString("button_replaceAll.AccessibleDescription");
			((System.Windows.Forms.Control)(this.button_replaceAll)).AccessibleName = resources.GetString("button_replaceAll.AccessibleName");
			((System.Windows.Forms.Control)(this.button_replaceAll)).Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("button_replaceAll.Anchor")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_replaceAll.BackgroundImage")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("button_replaceAll.Dock")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Enabled = ((bool)(resources.GetObject("button_replaceAll.Enabled")));
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("button_replaceAll.FlatStyle")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Font = ((System.Drawing.Font)(resources.GetObject("button_replaceAll.Font")));
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).Image = ((System.Drawing.Image)(resources.GetObject("button_replaceAll.Image")));
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_replaceAll.ImageAlign")));
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).ImageIndex = ((int)(resources.GetObject("button_replaceAll.ImageIndex")));
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("button_replaceAll.ImeMode")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Location = ((System.Drawing.Point)(resources.GetObject("button_replaceAll.Location")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Name = "button_replaceAll";
			((System.Windows.Forms.Control)(this.button_replaceAll)).RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("button_replaceAll.RightToLeft")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Size = ((System.Drawing.Size)(resources.GetObject("button_replaceAll.Size")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).TabIndex = ((int)(resources.GetObject("button_replaceAll.TabIndex")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Text = resources.GetString("button_replaceAll.Text");
			((System.Windows.Forms.ButtonBase)(this.button_replaceAll)).TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_replaceAll.TextAlign")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Visible = ((bool)(resources.GetObject("button_replaceAll.Visible")));
			((System.Windows.Forms.Control)(this.button_replaceAll)).Click += new System.EventHandler(this.button_replaceAll_Click);
			// 
			// button_skip
			// 
			((System.Windows.Forms.Control)(this.button_skip)).AccessibleDescription = resources.GetString("button_skip.AccessibleDescription");
			((System.Windows.Forms.Control)(this.button_skip)).AccessibleName = resources.GetString("button_skip.AccessibleName");
			((System.Windows.Forms.Control)(this.button_skip)).Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("button_skip.Anchor")));
			((System.Windows.Forms.Control)(this.button_skip)).BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_skip.BackgroundImage")));
			((System.Windows.Forms.Control)(this.button_skip)).Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("button_skip.Dock")));
			((System.Windows.Forms.Control)(this.button_skip)).Enabled = ((bool)(resources.GetObject("button_skip.Enabled")));
			((System.Windows.Forms.ButtonBase)(this.button_skip)).FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("button_skip.FlatStyle")));
			((System.Windows.Forms.Control)(this.button_skip)).Font = ((System.Drawing.Font)(resources.GetObject("button_skip.Font")));
			((System.Windows.Forms.ButtonBase)(this.button_skip)).Image = ((System.Drawing.Image)(resources.GetObject("button_skip.Image")));
			((System.Windows.Forms.ButtonBase)(this.button_skip)).ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_skip.ImageAlign")));
			((System.Windows.Forms.ButtonBase)(this.button_skip)).ImageIndex = ((int)(resources.GetObject("button_skip.ImageIndex")));
			((System.Windows.Forms.ButtonBase)(this.button_skip)).ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("button_skip.ImeMode")));
			((System.Windows.Forms.Control)(this.button_skip)).Location = ((System.Drawing.Point)(resources.GetObject("button_skip.Location")));
			((System.Windows.Forms.Control)(this.button_skip)).Name = "button_skip";
			((System.Windows.Forms.Control)(this.button_skip)).RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("button_skip.RightToLeft")));
			((System.Windows.Forms.Control)(this.button_skip)).Size = ((System.Drawing.Size)(resources.GetObject("button_skip.Size")));
			((System.Windows.Forms.Control)(this.button_skip)).TabIndex = ((int)(resources.GetObject("button_skip.TabIndex")));
			((System.Windows.Forms.Control)(this.button_skip)).Text = resources.GetString("button_skip.Text");
			((System.Windows.Forms.ButtonBase)(this.button_skip)).TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_skip.TextAlign")));
			((System.Windows.Forms.Control)(this.button_skip)).Visible = ((bool)(resources.GetObject("button_skip.Visible")));
			((System.Windows.Forms.Control)(this.button_skip)).Click += new System.EventHandler(this.button_skip_Click);
			// 
			// button_skipAll
			// 
			((System.Windows.Forms.Control)(this.button_skipAll)).AccessibleDescription = resources.GetString("button_skipAll.AccessibleDescription");
			((System.Windows.Forms.Control)(this.button_skipAll)).AccessibleName = resources.GetString("button_skipAll.AccessibleName");
			((System.Windows.Forms.Control)(this.button_skipAll)).Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("button_skipAll.Anchor")));
			((System.Windows.Forms.Control)(this.button_skipAll)).BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_skipAll.BackgroundImage")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("button_skipAll.Dock")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Enabled = ((bool)(resources.GetObject("button_skipAll.Enabled")));
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("button_skipAll.FlatStyle")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Font = ((System.Drawing.Font)(resources.GetObject("button_skipAll.Font")));
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).Image = ((System.Drawing.Image)(resources.GetObject("button_skipAll.Image")));
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_skipAll.ImageAlign")));
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).ImageIndex = ((int)(resources.GetObject("button_skipAll.ImageIndex")));
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("button_skipAll.ImeMode")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Location = ((System.Drawing.Point)(resources.GetObject("button_skipAll.Location")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Name = "button_skipAll";
			((System.Windows.Forms.Control)(this.button_skipAll)).RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("button_skipAll.RightToLeft")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Size = ((System.Drawing.Size)(resources.GetObject("button_skipAll.Size")));
			((System.Windows.Forms.Control)(this.button_skipAll)).TabIndex = ((int)(resources.GetObject("button_skipAll.TabIndex")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Text = resources.GetString("button_skipAll.Text");
			((System.Windows.Forms.ButtonBase)(this.button_skipAll)).TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("button_skipAll.TextAlign")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Visible = ((bool)(resources.GetObject("button_skipAll.Visible")));
			((System.Windows.Forms.Control)(this.button_skipAll)).Click += new System.EventHandler(this.button_skipAll_Click);
			// 
			// FamilyReplaceForm
			// 
			this.AcceptButton = this.button_skipAll;
			((System.Windows.Forms.Form)(this)).AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			((System.Windows.Forms.Form)(this)).AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			((System.Windows.Forms.ContainerControl)(this)).AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			((System.Windows.Forms.Form)(this)).AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			((System.Windows.Forms.Form)(this)).AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			((System.Windows.Forms.Form)(this)).ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			((System.Windows.Forms.Form)(this)).ControlBox = false;
			((System.Windows.Forms.Form)(this)).Controls.Add(this.button_skipAll);
			((System.Windows.Forms.Form)(this)).Controls.Add(this.button_skip);
			((System.Windows.Forms.Form)(this)).Controls.Add(this.button_replaceAll);
			((System.Windows.Forms.Form)(this)).Controls.Add(this.button_replace);
			((System.Windows.Forms.Form)(this)).Controls.Add(this.label1);
			((System.Windows.Forms.Form)(this)).Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			((System.Windows.Forms.Form)(this)).Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			((System.Windows.Forms.Form)(this)).FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			((System.Windows.Forms.Form)(this)).Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			((System.Windows.Forms.Form)(this)).ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			((System.Windows.Forms.Form)(this)).Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			((System.Windows.Forms.Form)(this)).MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			((System.Windows.Forms.Form)(this)).MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			((System.Windows.Forms.Form)(this)).Name = "FamilyReplaceForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			((System.Windows.Forms.Form)(this)).ShowInTaskbar = false;
			((System.Windows.Forms.Form)(this)).StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.ResumeLayout(false);
		}
		#endregion

		private void button_replace_Click(object sender, System.EventArgs e)
		{
			m_respond = FamilyReplaceForm.Respond.Replace;
			this.Close();
		}

		private void button_replaceAll_Click(object sender, System.EventArgs e)
		{
			m_respond = FamilyReplaceForm.Respond.ReplaceAll;
			this.Close();
		}

		private void button_skip_Click(object sender, System.EventArgs e)
		{
			m_respond = FamilyReplaceForm.Respond.Skip;
			this.Close();
		}

		private void button_skipAll_Click(object sender, System.EventArgs e)
		{
			m_respond = FamilyReplaceForm.Respond.SkipAll;
			this.Close();
		}

		/// <summary>
		/// Read this after the form has closed; until a button is clicked it returns the
		/// constructor's default.
		/// </summary>
		public FamilyReplaceForm.Respond GetResult()
		{
			return m_respond;
		}

		public enum Respond
		{
			Replace,
			ReplaceAll,
			Skip,
			SkipAll,
		}
	}
}
