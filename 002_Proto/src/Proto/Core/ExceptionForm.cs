/*
 * Shows a crash dialog for an exception where the user can describe the problem, post a report,
 * view the exception text and choose to restart. The constructor stores the tab-stripped exception
 * text and shrinks the form to hide the stack trace box, which "more info" reveals. Sending builds
 * a query from the text boxes, posts it and opens the returned bug page on its own thread. Every
 * close path goes through OnClosed, which ends the whole process, so a restart must be started
 * before Close.
 */
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Utilities;
using Proto.Properties;
using System.Threading;
using Uri = System.Uri;

namespace Proto.Core
{
    /// <summary>
    /// An UI interfece used to notify user about application crash.
    /// </summary>
    public class ExceptionForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Button exitButton;
        private Button sendButton;
        private TextBox descriptionTextBox;
        private Button moreInfoButton;
        private TextBox stackTraceTextBox;
        private PictureBox pictureBox1;
        private Label label2;
        private TextBox authorTextBox;
        private CheckBox checkBox1;

	    /// <summary>
	    /// Holds ex.ToString() without tabs; it is used both for the report and for the stack trace
	    /// box.
	    /// </summary>
	    private string exception;
        /// <summary>
        /// Placeholder texts set in InitializeComponent, captured so the Enter handlers can strip
        /// them later.
        /// </summary>
        private string descriptionText;
        private string authorText;

        /// <summary>
        /// Clean up any resources being used.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionForm));
            this.label1 = new Label();
            this.exitButton = new Button();
            this.sendButton = new Button();
            this.descriptionTextBox = new TextBox();
            this.moreInfoButton = new Button();
            this.stackTraceTextBox = new TextBox();
            this.pictureBox1 = new PictureBox();
            this.label2 = new Label();
            this.authorTextBox = new TextBox();
            this.checkBox1 = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.label1.FlatStyle = FlatStyle.Flat;
            this.label1.Font = new Font("Trebuchet MS", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.label1.ForeColor = Color.DimGray;
            this.label1.Location = new Point(160, 38);
            this.label1.Name = "label1";
            this.label1.Size = new Size(368, 38);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please provide description when it happened and how to reproduce error, so we can fix it.";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // exitButton
            // 
            this.exitButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.exitButton.Location = new Point(513, 431);
            this.exitButton.Margin = new Padding(3, 4, 3, 4);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new Size(87, 32);
            this.exitButton.TabIndex = 1;
            this.exitButton.Text = "close";
            this.exitButton.UseVisualStyleBackColor = true;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // sendButton
            // 
            this.sendButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.sendButton.Location = new Point(373, 431);
            this.sendButton.Margin = new Padding(3, 4, 3, 4);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new Size(135, 32);
            this.sendButton.TabIndex = 2;
            this.sendButton.Text = "send report + close";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.descriptionTextBox.ForeColor = Color.DarkGray;
            this.descriptionTextBox.Location = new Point(14, 83);
            this.descriptionTextBox.Margin = new Padding(3, 4, 3, 4);
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.Size = new Size(587, 132);
            this.descriptionTextBox.TabIndex = 4;
            this.descriptionTextBox.Text = "Please provide description";
            this.descriptionTextBox.Enter += new System.EventHandler(this.descriptionTextBox_Enter);
            // 
            // moreInfoButton
            // 
            this.moreInfoButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.moreInfoButton.Location = new Point(14, 431);
            this.moreInfoButton.Margin = new Padding(3, 4, 3, 4);
            this.moreInfoButton.Name = "moreInfoButton";
            this.moreInfoButton.Size = new Size(87, 32);
            this.moreInfoButton.TabIndex = 5;
            this.moreInfoButton.Text = "more info";
            this.moreInfoButton.UseVisualStyleBackColor = true;
            this.moreInfoButton.Click += new System.EventHandler(this.moreInfoButton_Click);
            // 
            // stackTraceTextBox
            // 
            this.stackTraceTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.stackTraceTextBox.Location = new Point(14, 256);
            this.stackTraceTextBox.Margin = new Padding(3, 4, 3, 4);
            this.stackTraceTextBox.Multiline = true;
            this.stackTraceTextBox.Name = "stackTraceTextBox";
            this.stackTraceTextBox.ScrollBars = ScrollBars.Both;
            this.stackTraceTextBox.Size = new Size(587, 166);
            this.stackTraceTextBox.TabIndex = 6;
            this.stackTraceTextBox.Text = "exception details";
            this.stackTraceTextBox.Visible = false;
            this.stackTraceTextBox.WordWrap = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.crash;
            this.pictureBox1.Location = new Point(14, 14);
            this.pictureBox1.Margin = new Padding(3, 4, 3, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(62, 62);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.label2.FlatStyle = FlatStyle.Flat;
            this.label2.Font = new Font("Trebuchet MS", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label2.Location = new Point(84, 14);
            this.label2.Name = "label2";
            this.label2.Size = new Size(519, 24);
            this.label2.TabIndex = 0;
            this.label2.Text = "Proto FAIL - sorry about that";
            this.label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // authorTextBox
            // 
            this.authorTextBox.ForeColor = Color.DarkGray;
            this.authorTextBox.Location = new Point(14, 222);
            this.authorTextBox.Name = "authorTextBox";
            this.authorTextBox.Size = new Size(587, 21);
            this.authorTextBox.TabIndex = 8;
            this.authorTextBox.Text = "Enter email address if you want to be notified about fix, if not then please enter your name";
            this.authorTextBox.Enter += new System.EventHandler(this.authorTextBox_Enter);
            // 
            // checkBox1
            // 
            this.checkBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = CheckState.Checked;
            this.checkBox1.Location = new Point(251, 437);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(100, 22);
            this.checkBox1.TabIndex = 9;
            this.checkBox1.Text = "restart Proto";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // ExceptionForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(615, 476);
            this.ControlBox = false;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.authorTextBox);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.stackTraceTextBox);
            this.Controls.Add(this.moreInfoButton);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new Font("Trebuchet MS", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.ForeColor = Color.Black;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExceptionForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.ExceptionForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Initializes the ExceptionForm class
        /// </summary>
        /// <param name="ex">The exception that caused the crash</param>
        public ExceptionForm(System.Exception ex)
        {
            this.InitializeComponent();
            exception = ex.ToString().Replace("\t", "");
            // A height of 335 cuts off the stack trace area, and the bottom-anchored buttons move
            // up with the edge.
            this.Size = new System.Drawing.Size(this.Size.Width, 335);

            // This must run after InitializeComponent, because the placeholders are assigned
            // there.
            descriptionText = descriptionTextBox.Text;
            authorText = authorTextBox.Text;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Each cleanup step catches its own failure so that the Exit below is always reached.
            try 
            {
                Engine.SendMessageToModule("Proto", "ExitProto");
            }
            catch
            {
                // module was unload because of the crash or is crashing now too
            }
            try
            {
                GuiManager.MainWindow.notifyIcon1.Dispose();
            }
            catch
            {
            }
            // Exit(-1) ends the process whatever other threads are doing, so closing this form
            // always terminates the application.
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// Applies some UI modifications prior to showing the form
        /// </summary>
        private void ExceptionForm_Load(object sender, System.EventArgs e)
        {
            this.CenterToScreen();
        }

        /// <summary>
        /// Attempts to send a crash report to Proto's webpage
        /// </summary>
        private void sendButton_Click(object sender, System.EventArgs e)
        {
			try 
            {
                // A failure in sending is swallowed and the form still closes.
                var bug = SendReport();

                // report may have been sent, open issue on website
                Thread t = new Thread(() => 
                { 
                    Shell32.ShellExecute.Start(new System.Diagnostics.ProcessStartInfo(bug)); 
                } );
                t.Start();
            }
            catch
            {
            }

            this.CloseForm();
		}

        /// <summary>
        /// Posts the report and returns the address of its bug page
        /// </summary>
        internal string SendReport()
        {
                string description = System.Uri.EscapeDataString(descriptionTextBox.Text);
                string stack = System.Uri.EscapeDataString(exception);
                string version = System.Uri.EscapeDataString(Engine.Version);
                const string url = "http://fendenor.pl/proto/bugreport.aspx";
                // The query keys are s = stack, d = description, v = version, a = author and sys =
                // OS version.
                string data = string.Format("s={0}&d={1}&v={2}&a={3}&sys={4}",
                    stack, 
                    description, 
                    version,
                    System.Uri.EscapeDataString(authorTextBox.Text),
                    System.Environment.OSVersion.ToString());

                // The string returned by the post is used as the bug id in the page address.
                string id = ProtoWebRequest.Post(url + "?" + data); 

                return string.Format("http://fendenor.pl/proto/viewbug.aspx?id={0}", id);
        }

        /// <summary>
        /// Shows more info
        /// </summary>
        private void moreInfoButton_Click(object sender, System.EventArgs e)
        {
            // A height of 508 brings the stack trace box, placed at y 256, back into view.
            this.Size = new System.Drawing.Size(this.Size.Width, 508);
            this.stackTraceTextBox.Text = exception;
            this.stackTraceTextBox.Visible = true;
            this.CenterToScreen();
        }

        /// <summary>
        /// Closes the form
        /// </summary>
        private void exitButton_Click(object sender, System.EventArgs e)
        {
            this.CloseForm();
        }

        /// <summary>
        /// Closes the form
        /// </summary>
        private void CloseForm()
        {
            // save this thing before closing, because it will fail after it's closed
            bool doRestart = this.checkBox1.Checked;

            // Restart the app (closing exits Proto)
            if (doRestart)
            {
                try
                {
                    // The new instance is started before Close, because OnClosed exits the current
                    // process.
                    System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                }
                catch
                {

                }
            }

            this.Close();
        }

       // focus on textbox
        private void descriptionTextBox_Enter(object sender, System.EventArgs e)
        {
            descriptionTextBox.ForeColor = Color.Black;
            // Replace removes only the placeholder, so text the user already typed survives
            // refocusing. For example, "Please provide description" becomes "", while "crash on
            // copy" stays unchanged.
            descriptionTextBox.Text = descriptionTextBox.Text.Replace(descriptionText, "");
        }

        private void authorTextBox_Enter(object sender, System.EventArgs e)
        {
            authorTextBox.ForeColor = Color.Black;
            authorTextBox.Text = authorTextBox.Text.Replace(authorText, "");
        }
    }
}
