/*
 * Drives the message box, family replace and copy progress forms, plus the sign-in refusals,
 * through forms opened with Show rather than as modal dialogs. Buttons are pressed with
 * PerformClick, F1 is raised through reflection and Enter is sent as a raw key-down message. The
 * tests then read labels, focus, button spacing, dialog results and the topic recorded by the
 * shared host help manager. Every test instance first sets the host's text font in the
 * constructor, and the family replace font assertion relies on that. The sign-in test catches the
 * framework's own modal message box with a polling timer and restores the static security context
 * afterwards.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CCServerProxies.Security;
using Connectivity.Library.Client.ContentCenter.Browse;
using Connectivity.Library.Common.ContentCenter.Objects;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    /// <summary>The library's dialogs, driven without ShowDialog so nothing waits for a user.</summary>
    public class DialogTests
    {
        public DialogTests()
        {
            // xUnit builds a new instance for every test, so each test starts from Tahoma at size
            // 11; the family replace test checks that size on its buttons.
            TestHost.App.GeneralOptions = new Inventor.GeneralOptions { TextAppearance = "Tahoma", TextSize = 11 };
        }

        /// <summary>
        /// Searches all descendants because the second argument is true, then takes the first
        /// match; a missing name makes the [0] index throw, which fails the test.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        private static byte[] Png(Image image)
        {
            // ImageConverter writes the image out as encoded bytes, so two icons compare equal
            // only when those bytes match exactly.
            return (byte[])new ImageConverter().ConvertTo(image, typeof(byte[]));
        }

        // Labels and click results share their names; presets are the answers each default button gives.
        [Theory]
        [InlineData(MessageButtons.OK, "OK", "OK")]
        [InlineData(MessageButtons.OKCancel, "OK|Cancel", "Cancel|Cancel")]
        [InlineData(MessageButtons.RetryCancel, "Retry|Cancel", "Retry|Cancel")]
        [InlineData(MessageButtons.YesNo, "Yes|No", "Yes|No")]
        [InlineData(MessageButtons.AbortRetryIgnore, "Abort|Retry|Ignore", "Abort|Retry|Ignore")]
        [InlineData(MessageButtons.YesNoCancel, "Yes|No|Cancel", "Yes|No|Cancel")]
        public void MessageBoxButtonsGetLabelsPresetFocusSpacingAndClickResults(MessageButtons set, string labels, string presets)
        {
            // Pass i makes the i-th label the default button, and the i-th preset is the
            // DialogResult that default leaves before any click; for OKCancel both defaults leave
            // Cancel.
            string[] names = labels.Split('|'), preset = presets.Split('|');
            for (int i = 0; i < names.Length; i++)
            {
                // Shifting the index by 8 bits gives 0, 256 and 512, the values for the first,
                // second and third default button.
                var form = new MessageBoxForm("Text", "Caption", set, MessageIcon.None, (MessageDefaultButton)(i << 8));
                Button[] buttons = { form.btnButton1, form.btnButton2, form.btnButton3 };
                for (int k = 0; k < names.Length; k++)
                {
                    Assert.Equal(names[k], buttons[k].Text);
                    // Adjacent buttons must sit exactly 10 pixels apart, measured from the right
                    // edge of one to the left edge of the next.
                    if (k > 0)
                        Assert.Equal(10, buttons[k].Left - buttons[k - 1].Right);
                }
                // The default button must hold the focus.
                Assert.Same(buttons[i], form.ActiveControl);
                Assert.Equal(preset[i], form.DialogResult.ToString());
                // Clicks a button other than the default where one exists: for YesNoCancel, pass 2
                // clicks index 0 (Yes); with a single OK button, (0 + 1) % 1 clicks OK itself.
                int click = (i + 1) % names.Length;
                form.Show();
                buttons[click].PerformClick();
                Assert.Equal(names[click], form.DialogResult.ToString());
                // The click must close the form, and a form opened with Show is disposed when it
                // closes.
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void HelpButtonAndF1ShowTheTopicOnlyWithAHelpId()
        {
            // The help file name is built from this version, so 27.1 leads to ADMMain_27_1.chm in
            // the assertions below.
            TestHost.App.SoftwareVersion.Major = 27;
            TestHost.App.SoftwareVersion.Minor = 1;
            // OnHelpRequested is protected on Control, so F1 is raised through reflection with the
            // form as the target.
            MethodInfo f1 = typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance);
            // An empty id must hide the help button and its image and show no topic; a non-empty
            // id must show the topic from both the button and F1.
            foreach (string id in new[] { "", "Topic_Replace" })
            {
                using (var form = new MessageBoxForm("Text", "Caption", MessageButtons.OK, MessageIcon.None, id))
                {
                    form.Show();
                    var help = Find<Button>(form, "btnHelp");
                    Assert.Equal(id != "", help.Visible);
                    Assert.Equal(id != "", help.Image != null);
                    // A fresh help manager clears the last file and topic, so Topic reports only
                    // what this click showed; the same reset comes before F1.
                    TestHost.App.HelpManager = new Inventor.HelpManager();
                    help.PerformClick();
                    Assert.Equal(id == "" ? null : "ADMMain_27_1.chm|Topic_Replace", Topic());
                    TestHost.App.HelpManager = new Inventor.HelpManager();
                    f1.Invoke(form, new object[] { new HelpEventArgs(Point.Empty) });
                    Assert.Equal(id == "" ? null : "ADMMain_27_1.chm|Topic_Replace", Topic());
                }
            }
        }

        private static string Topic()
        {
            var help = TestHost.App.HelpManager;
            // Returns null when nothing was shown, otherwise the file and topic joined by a bar.
            return help.LastHelpFile == null ? null : help.LastHelpFile + "|" + help.LastTopic;
        }

        [Fact]
        public void StopShowsTheSameRedCrossAsErrorAndHand()
        {
            // Builds a form for the given icon and returns its picture as encoded bytes; the form
            // is disposed once the bytes are read.
            byte[] Shown(MessageIcon icon)
            {
                using (var form = new MessageBoxForm("Text", "Caption", MessageButtons.OK, icon))
                    return Png(Find<PictureBox>(form, "picIcon").Image);
            }
            // Stop must produce the same bytes as both Error and Hand.
            Assert.Equal(Shown(MessageIcon.Error), Shown(MessageIcon.Stop));
            Assert.Equal(Shown(MessageIcon.Hand), Shown(MessageIcon.Stop));
        }

        [Theory]
        [InlineData("button_replace", "Replace", FamilyReplaceForm.Respond.Replace)]
        [InlineData("button_replaceAll", "Replace All", FamilyReplaceForm.Respond.ReplaceAll)]
        [InlineData("button_skip", "Skip", FamilyReplaceForm.Respond.Skip)]
        [InlineData("button_skipAll", "Skip All", FamilyReplaceForm.Respond.SkipAll)]
        [InlineData(null, null, FamilyReplaceForm.Respond.SkipAll)]
        public void FamilyReplaceFormAnswersWithTheClickedButton(string name, string label, FamilyReplaceForm.Respond expected)
        {
            var form = new FamilyReplaceForm();
            form.Show();
            // With no button named, the form is closed directly, and the closed form must still
            // answer SkipAll.
            if (name == null)
            {
                form.Close();
            }
            else
            {
                var button = Find<Button>(form, name);
                Assert.Equal(label, button.Text);
                // This size comes from the host text size set in the constructor.
                Assert.Equal(11f, button.Font.Size);
                button.PerformClick();
            }
            Assert.True(form.IsDisposed);
            Assert.Equal(expected, form.GetResult());
        }

        [Fact]
        public void EnterOnANewlyShownFamilyReplaceFormGivesSkipAll()
        {
            var form = new FamilyReplaceForm();
            form.Show();
            // Pumps pending messages so the newly shown form settles its focus before the key is
            // sent.
            Application.DoEvents();
            // the key goes to the focused control as the message loop hands it on
            var enter = Message.Create(form.ActiveControl.Handle, 0x100 /* WM_KEYDOWN */, (System.IntPtr)Keys.Enter, System.IntPtr.Zero);
            // PreProcessMessage returning true means Enter was handled before it reached the
            // control's own key handling.
            Assert.True(form.ActiveControl.PreProcessMessage(ref enter));
            // Lets the close that Enter caused finish; after that the form must be disposed.
            Application.DoEvents();
            Assert.True(form.IsDisposed);
            Assert.Equal(FamilyReplaceForm.Respond.SkipAll, form.GetResult());
        }

        [Fact]
        public void ProgressFormShowsFamilyStatusAndABarOnlyInRange()
        {
            var form = new CopyToProgressBarForm();
            form.Show();
            var bar = Find<ProgressBar>(form, "m_progressBar");
            // The range is 0 to 10, so 4 lies inside it and shows the bar at 4, while 11 lies
            // outside and hides the bar.
            form.Begin(0, 10);
            form.SetFamilyName("Hex Bolt");
            form.SetProgressStatus("Copying 4 of 10", 4);
            Assert.Equal("Hex Bolt", Find<Label>(form, "m_FamilyNameLabel").Text);
            Assert.Equal("Copying 4 of 10", Find<Label>(form, "m_ProgressLabel").Text);
            Assert.Equal(10, bar.Maximum);
            Assert.True(bar.Visible);
            Assert.Equal(4, bar.Value);
            form.SetProgressStatus("Done", 11);
            Assert.False(bar.Visible);
            form.CloseForm();
        }

        [Theory]
        [InlineData(0, true, "You are signed in as an anonymous user. Sign in with a user name to continue.")]
        [InlineData(7, false, "You do not have permission to edit content.")]
        public void SignInRefusalsShowTheirMessageFromTheResources(long userId, bool canEdit, string message)
        {
            // User id 0 must lead to the anonymous sign-in message, and user 7 without edit rights
            // must lead to the permission message.
            SignInUtil.SetSecurityContext(userId, "ticket", "server", "user", "", "vault", default(SecurityContext.AccessOptionEnum), canEdit);
            string caption = null, text = null;
            // The refusal appears as a modal message box, and its message loop still delivers this
            // timer's ticks; every 50 ms a tick looks for the framework's nested message box form
            // among the open forms.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form box = null;
                foreach (Form open in Application.OpenForms)
                    if (open.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                        box = open;
                if (box == null)
                    return;
                // Stopping first keeps a later tick from reading again; the text comes from the
                // box's private msgbox_text field, and closing the box lets GetSecurityContext
                // return.
                timer.Stop();
                caption = box.Text;
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            try
            {
                Assert.Null(new SignInUtil().GetSecurityContext());
            }
            finally
            {
                // Runs even when the assertion fails, so later tests do not inherit the anonymous
                // or read-only context.
                timer.Dispose();
                // Signed out, with edit rights, as before the test.
                SignInUtil.SetSecurityContext(0, null, "server", null, null, null, default(SecurityContext.AccessOptionEnum), true);
                SignInUtil.SetSecurityContext(0, null, null, null, null, null, default(SecurityContext.AccessOptionEnum), true);
            }
            // Caption and text are compared only after cleanup; if the box never appeared, both
            // stay null and these checks fail.
            Assert.Equal("Sign In", caption);
            Assert.Equal(message, text);
        }
    }
}
