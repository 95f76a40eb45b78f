/*
 * Builds a modal message window: the caption, text that can be several lines, an optional system
 * icon, and up to three answer buttons with a preset answer and focus. The constructor runs a
 * fixed sequence. It loads the translated button labels and the form font first, sizes the text
 * area and form height next, then sets up and positions the buttons, and places the icon last so
 * it can centre against the final text height. Each answer button's Click handler stores its
 * DialogResult and closes the form. The help button and F1 both go through btnHelp_Click, which
 * acts only when a help id was supplied.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.Library.Common.Resources;
using Connectivity.Library.Common.Windows;

namespace Connectivity.Library.Common.ContentCenter.Objects

{
    public class MessageBoxForm : Form
    {
        /// <summary>
        /// Gap in pixels between neighbouring buttons in both layouts of AlignButtons.
        /// </summary>
        private const int MARGIN = 10;

        /// <summary>
        /// Set only when the constructor gets a non-empty help id, so btnHelp_Click does nothing
        /// otherwise.
        /// </summary>
        private string m_helpId;

        private IContainer components;

        private Panel pnlBottom;

        /// <summary>
        /// The three answer buttons are public, so callers can reach them after construction; their
        /// labels and handlers depend on the MessageButtons value.
        /// </summary>
        public Button btnButton3;

        public Button btnButton1;

        public Button btnButton2;

        private Button btnHelp;

        private Panel pnlIconText;

        private Label lblText;

        private PictureBox picIcon;

        /// <summary>
        /// Hides Form.DialogResult with a plain pass-through, so reads and writes through a
        /// MessageBoxForm reference reach the same base value that the click handlers set.
        /// </summary>
        public new DialogResult DialogResult
        {
            get
            {
                return base.DialogResult;
            }
            set
            {
                base.DialogResult = value;
            }
        }

        public MessageBoxForm(string text) : this(text, "", MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1, "")
        {
        }

        public MessageBoxForm(string text, string caption) : this(text, caption, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1, "")
        {

        }

        public MessageBoxForm(string text, string caption, MessageButtons buttons, MessageIcon icon) : this(text, caption, buttons, icon, MessageDefaultButton.Button1, "")
        {

        }

        public MessageBoxForm(string text, string caption, MessageButtons buttons, MessageIcon icon, string helpID) : this(text, caption, buttons, icon, MessageDefaultButton.Button1, helpID)
        {

        }

        public MessageBoxForm(string text, string caption, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton) : this(text, caption, buttons, icon, defaultButton, "")
        {

        }

        /// <summary>
        /// English defaults that InitializeFontHelp always overwrites with resource strings before
        /// InitializeButtons reads them.
        /// </summary>
        private string OK = "OK";

        private string CANCEL = "Cancel";

        private string YES = "Yes";

        private string NO = "No";

        private string RETRY = "Retry";

        private string ABORT = "Abort";

        private string IGNORE = "Ignore";

        private ResourceManagerUtil m_res = new ResourceManagerUtil();

        /// <summary>
        /// The call order matters. Labels and font must exist before AlignText measures and
        /// InitializeButtons assigns texts, and InitializeIcon needs the label height that
        /// AlignText has already adjusted. A null text throws in AlignText.
        /// </summary>
        public MessageBoxForm(string text, string caption, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton, string helpID)
        {


            InitializeComponent();
            // Runs before AlignText, which measures lines with the form's Font, so a font set here
            // is the one used for height calculation.
            InitializeFontHelp(helpID);
            Text = caption;
            AlignText(text);
            // The help button is shown exactly when a non-empty help id was given, matching the
            // condition under which m_helpId is stored.
            InitializeButtons(buttons, defaultButton, !string.IsNullOrEmpty(helpID));
            InitializeIcon(icon);
        }

        private void InitializeFontHelp(string helpID)
        {
            OK = m_res.GetString("Common.MessageBox.OK");
            CANCEL = m_res.GetString("Common.MessageBox.Cancel");
            YES = m_res.GetString("Common.MessageBox.Yes");
            NO = m_res.GetString("Common.MessageBox.No");
            RETRY = m_res.GetString("Common.MessageBox.Retry");
            ABORT = m_res.GetString("Common.MessageBox.Abort");
            IGNORE = m_res.GetString("Common.MessageBox.Ignore");

            FontUtil.SetControlFont(this, InvAppWrapper.CurrentFont);
            if (!string.IsNullOrEmpty(helpID))
            {
                // The icon goes through an ImageList, which turns it into a bitmap at the list's
                // image size (16x16 by default) before it becomes the button image.
                ImageList images = new ImageList();
                images.Images.Add((Icon)m_res.GetObject("command.help"));
                btnHelp.Image = images.Images[0];
                m_helpId = helpID;
            }
        }

        private void InitializeIcon(MessageIcon icon)
        {
            // Starts visible; only the no-icon branch hides it.
            picIcon.Visible = true;
            Image image = null;
            switch (icon)
            {
                case MessageIcon.Asterisk:
                    image = SystemIcons.Asterisk.ToBitmap();
                    break;
                case MessageIcon.Error:
                    image = SystemIcons.Error.ToBitmap();
                    break;
                case MessageIcon.Exclamation:
                    image = SystemIcons.Exclamation.ToBitmap();
                    break;
                case MessageIcon.Hand:
                    image = SystemIcons.Hand.ToBitmap();
                    break;
                case MessageIcon.Information:
                    image = SystemIcons.Information.ToBitmap();
                    break;
                case MessageIcon.Question:
                    image = SystemIcons.Question.ToBitmap();
                    break;
                case MessageIcon.Stop:
                    image = SystemIcons.Hand.ToBitmap();
                    break;
                case MessageIcon.Warning:
                    image = SystemIcons.Warning.ToBitmap();
                    break;
                default:
                    {
                        // With no icon, the label's left edge moves to where the icon was and its
                        // width grows by the same amount, so its right edge stays put; with the
                        // designer values 80 and 12 the label moves to 12 and widens from 434 to
                        // 502.
                        int diff = lblText.Left - picIcon.Left;
                        lblText.Left = picIcon.Left;
                        lblText.Width += diff;
                        picIcon.Visible = false;
                        break;
                    }
            }
            if (image != null)
            {
                picIcon.Image = image;
                // Centres the icon against the label when the label is taller: label 171 high and
                // image 32 high give Top = 139 / 2 = 69. Otherwise the icon is centred in the
                // whole text panel.
                int HeightDifference = lblText.Height - image.Height;
                if (HeightDifference > 0)
                {
                    picIcon.Top = HeightDifference / 2;
                }
                else
                {
                    picIcon.Top = (pnlIconText.Height - image.Height) / 2;
                }
            }
        }

        private void InitializeButtons(MessageButtons buttons, MessageDefaultButton defaultButton, bool helpVisible)
        {
            // Stays 1 for OK, and also for a value no case matches; in that case all three buttons
            // stay visible with their designer text and no handlers.
            int usedButtonCount = 1;
            btnHelp.Visible = helpVisible;
            btnButton1.Visible = true;
            btnButton2.Visible = true;
            btnButton3.Visible = true;

            // Button1 is the focused default unless a case below moves focus to the requested
            // default button.
            ActiveControl = btnButton1;
            switch (buttons)
            {
                case MessageButtons.OK:
                    btnButton2.Visible = false;
                    btnButton3.Visible = false;
                    btnButton1.Text = OK;
                    btnButton1.Click += OKClick;
                    // OK has one button, so any defaultButton value is ignored and the preset
                    // answer is OK.
                    base.DialogResult = DialogResult.OK;
                    break;
                case MessageButtons.OKCancel:
                    btnButton3.Visible = false;
                    btnButton1.Text = OK;
                    btnButton2.Text = CANCEL;
                    usedButtonCount = 2;
                    btnButton1.Click += OKClick;
                    btnButton2.Click += CancelClick;
                    // Focus follows defaultButton here, but the preset answer is Cancel in both
                    // branches.
                    if (defaultButton == MessageDefaultButton.Button2)
                    {
                        ActiveControl = btnButton2;
                    }
                    base.DialogResult = DialogResult.Cancel;
                    break;
                case MessageButtons.RetryCancel:
                    btnButton3.Visible = false;
                    btnButton1.Text = RETRY;
                    btnButton2.Text = CANCEL;
                    usedButtonCount = 2;
                    btnButton1.Click += RetryClick;
                    btnButton2.Click += CancelClick;
                    if (defaultButton == MessageDefaultButton.Button2)
                    {
                        ActiveControl = btnButton2;
                        base.DialogResult = DialogResult.Cancel;
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Retry;
                    }
                    break;
                case MessageButtons.YesNo:
                    btnButton3.Visible = false;
                    btnButton1.Text = YES;
                    btnButton2.Text = NO;
                    usedButtonCount = 2;
                    btnButton1.Click += YesClick;
                    btnButton2.Click += NoClick;
                    if (defaultButton == MessageDefaultButton.Button2)
                    {
                        ActiveControl = btnButton2;
                        base.DialogResult = DialogResult.No;
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Yes;
                    }
                    break;
                case MessageButtons.AbortRetryIgnore:
                    btnButton1.Text = ABORT;
                    btnButton2.Text = RETRY;
                    btnButton3.Text = IGNORE;
                    usedButtonCount = 3;
                    btnButton1.Click += AbortClick;
                    btnButton2.Click += RetryClick;
                    btnButton3.Click += IgnoreClick;
                    if (defaultButton == MessageDefaultButton.Button2)
                    {
                        ActiveControl = btnButton2;
                        base.DialogResult = DialogResult.Retry;
                    }
                    else if (defaultButton == MessageDefaultButton.Button3)
                    {
                        ActiveControl = btnButton3;
                        base.DialogResult = DialogResult.Ignore;
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Abort;
                    }
                    break;
                case MessageButtons.YesNoCancel:
                    btnButton1.Text = YES;
                    btnButton2.Text = NO;
                    btnButton3.Text = CANCEL;
                    usedButtonCount = 3;
                    btnButton1.Click += YesClick;
                    btnButton2.Click += NoClick;
                    btnButton3.Click += CancelClick;
                    if (defaultButton == MessageDefaultButton.Button2)
                    {
                        ActiveControl = btnButton2;
                        base.DialogResult = DialogResult.No;
                    }
                    else if (defaultButton == MessageDefaultButton.Button3)
                    {
                        ActiveControl = btnButton3;
                        base.DialogResult = DialogResult.Cancel;
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Yes;
                    }
                    break;
            }
            // Runs after the switch because it needs the final count of visible answer buttons.
            AlignButtons(usedButtonCount, helpVisible);
        }

        private void AlignButtons(int visibleButtons, bool helpVisible)
        {
            // All answer buttons share Button1's size, so one width drives every offset.
            Size size = btnButton1.Size;
            if (helpVisible)
            {
                // Buttons are packed right to left from the highest-numbered visible one, each
                // step moving left by width plus MARGIN. The decrements let a count of 3 fall
                // through all three blocks. For width 103 and Right R, three buttons get lefts
                //
                int right = Right - 20 - size.Width;
                if (visibleButtons == 3)
                {
                    btnButton3.Left = right;
                    right -= MARGIN + size.Width;
                    visibleButtons--;
                }
                if (visibleButtons == 2)
                {
                    btnButton2.Left = right;
                    right -= MARGIN + size.Width;
                    visibleButtons--;
                }
                if (visibleButtons == 1)
                {
                    btnButton1.Left = right;
                    right -= MARGIN + size.Width;
                    visibleButtons--;
                }
            }
            else
            {
                // Without help, the buttons are centred on the form width. Only counts 1 to 3 are
                // handled, which is all InitializeButtons passes.
                switch (visibleButtons)
                {
                    case 1:
                        btnButton1.Left = (Width - size.Width) / 2;
                        break;
                    case 2:
                        // Leaves a 10-pixel gap centred on the form: for Width 541, Button1 sits
                        // at 162 and ends at 265, and Button2 starts at 275.
                        btnButton1.Left = (Width - MARGIN) / 2 - size.Width;
                        btnButton2.Left = (Width + MARGIN) / 2;
                        break;
                    case 3:
                        {
                            btnButton2.Left = (Width - size.Width) / 2;
                            btnButton1.Left = btnButton2.Left - MARGIN - size.Width;
                            btnButton3.Left = btnButton2.Left + MARGIN + size.Width;
                            break;
                        }
                    default:
                        throw new ArgumentException("Invalid buttons for a messagebox.");
                }
            }
        }

        private void AlignText(string text)
        {
            // Removing carriage returns first lets CRLF and LF text split into the same lines; the
            // label then shows this stripped text.
            text = text.Replace("\r", "");
            string[] lines = text.Split('\n');
            int lineHeight = Font.Height;
            // The 10 is fixed padding added before any line.
            int calculatedHeight = 10;
            foreach (string line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    Size textSize = TextRenderer.MeasureText(line, Font);
                    int numLines = textSize.Width / lblText.Width + 1;
                    calculatedHeight += numLines * textSize.Height + 2;
                    continue;
                }
                // An empty line, such as a blank line between paragraphs, adds one and a half font
                // heights: 21 pixels for a font height of 14.
                calculatedHeight += (int)(lineHeight * 1.5f);
            }
            // The same difference, which may be negative, goes to both the label and the form, so
            // the bottom button panel keeps its height while the text area grows or shrinks to
            // fit.
            int diffHeight = calculatedHeight - lblText.Height;
            lblText.Height += diffHeight;
            Height += diffHeight;
            lblText.Text = text;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(m_helpId))
            {
                RegistryUtils.ShowHelpOfTheTopic(m_helpId);
            }
        }

        /// <summary>
        /// Each answer handler stores its own result and then closes the form, so a modal
        /// ShowDialog returns that value.
        /// </summary>
        private void OKClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void AbortClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Abort;
            Close();
        }

        private void RetryClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Retry;
            Close();
        }

        private void IgnoreClick(object sender, EventArgs e)
        {
            // Button3 has a designer DialogResult of Cancel, which the button applies to the form
            // before its Click handlers run; this assignment comes later and decides the result.
            base.DialogResult = DialogResult.Ignore;
            Close();
        }

        private void YesClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Yes;
            Close();
        }

        private void NoClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.No;
            Close();
        }
        /// <summary>
        /// F1 raises HelpRequested. The handler reuses the help button's logic, which ignores its
        /// arguments, and marks the event handled so it is not passed on to the parent.
        /// </summary>
        private void MessageBoxForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            if (hlpevent == null)
                return;
            if (!hlpevent.Handled)
            {
                this.btnHelp_Click(null, null);
                hlpevent.Handled = true;
            }
        }
        /// <summary>
        /// Disposes the component container if there is one, then lets the base form dispose its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the starting layout: the bottom panel with the buttons, and the text panel with the
        /// label and icon. The constructor's helpers later overwrite the label height, icon
        /// position, button positions and form height. Only the help button and the form's
        /// HelpRequested are wired here; answer handlers are added in InitializeButtons.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnButton3 = new System.Windows.Forms.Button();
            this.btnButton1 = new System.Windows.Forms.Button();
            this.btnButton2 = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.pnlIconText = new System.Windows.Forms.Panel();
            this.lblText = new System.Windows.Forms.Label();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.pnlBottom.SuspendLayout();
            this.pnlIconText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnButton3);
            this.pnlBottom.Controls.Add(this.btnButton1);
            this.pnlBottom.Controls.Add(this.btnButton2);
            this.pnlBottom.Controls.Add(this.btnHelp);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 207);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(525, 51);
            this.pnlBottom.TabIndex = 0;
            // 
            // btnButton3
            // 
            this.btnButton3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnButton3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnButton3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnButton3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnButton3.Location = new System.Drawing.Point(411, 10);
            this.btnButton3.Name = "btnButton3";
            this.btnButton3.Size = new System.Drawing.Size(103, 25);
            this.btnButton3.TabIndex = 3;
            this.btnButton3.Text = "Button3";
            // 
            // btnButton1
            // 
            this.btnButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnButton1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnButton1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnButton1.Location = new System.Drawing.Point(187, 10);
            this.btnButton1.Name = "btnButton1";
            this.btnButton1.Size = new System.Drawing.Size(103, 25);
            this.btnButton1.TabIndex = 1;
            this.btnButton1.Text = "Button1";
            // 
            // btnButton2
            // 
            this.btnButton2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnButton2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnButton2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnButton2.Location = new System.Drawing.Point(300, 10);
            this.btnButton2.Name = "btnButton2";
            this.btnButton2.Size = new System.Drawing.Size(103, 25);
            this.btnButton2.TabIndex = 2;
            this.btnButton2.Text = "Button2";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnHelp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnHelp.Location = new System.Drawing.Point(10, 10);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(28, 25);
            this.btnHelp.TabIndex = 4;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // pnlIconText
            // 
            this.pnlIconText.Controls.Add(this.lblText);
            this.pnlIconText.Controls.Add(this.picIcon);
            this.pnlIconText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlIconText.Location = new System.Drawing.Point(0, 0);
            this.pnlIconText.MinimumSize = new System.Drawing.Size(40, 40);
            this.pnlIconText.Name = "pnlIconText";
            this.pnlIconText.Size = new System.Drawing.Size(525, 207);
            this.pnlIconText.TabIndex = 1;
            // 
            // lblText
            // 
            this.lblText.Location = new System.Drawing.Point(80, 22);
            this.lblText.MinimumSize = new System.Drawing.Size(40, 40);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(434, 171);
            this.lblText.TabIndex = 10;
            // 
            // picIcon
            // 
            this.picIcon.Location = new System.Drawing.Point(12, 63);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(62, 50);
            this.picIcon.TabIndex = 0;
            this.picIcon.TabStop = false;
            // 
            // MessageBoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(525, 258);
            this.Controls.Add(this.pnlIconText);
            this.Controls.Add(this.pnlBottom);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(150, 100);
            this.Name = "MessageBoxForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MessageBoxForm_HelpRequested);
            this.pnlBottom.ResumeLayout(false);
            this.pnlIconText.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
