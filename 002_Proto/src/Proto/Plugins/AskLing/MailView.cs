/*
 * A tab for writing a plain-text mail, with one input for recipients, one for the subject and a
 * text control for the body, and a background job that sends it over SMTP. ProcessKey gives the
 * base Tab the first chance at each key. After that, Tab, Down and Up move focus round the three
 * controls, Ctrl+Return calls Evaluate, and any other key goes to the focused control. If the job
 * fails, it sets the error flag, and DrawView then draws only an error label until the next key.
 * Cancel kills the job that Evaluate last started.
 */
using System;
using Proto.Core;
using Proto.Core.Controls;
using System.Drawing;
using Proto.Core.Utilities;
using System.Windows.Forms;
using System.Net.Mail;
using TextBox = Proto.Core.Controls.TextBox;

namespace Proto.Plugins.AskLing
{
    class MailView : Tab
    {
        /// <summary>
        /// DrawView checks this first; while it is true the whole form is replaced by a wait label.
        /// </summary>
        private volatile bool sending;
        /// <summary>
        /// The send job's delegate writes this and DrawView reads it, so it is shared across
        /// threads.
        /// </summary>
        private volatile bool error;
        private ProtoInputControl toAddress;
        private ProtoInputControl topic;
        private TextBox text;

        /// <summary>
        /// Index into controls of the one control whose Focused flag is set; the constructor starts
        /// it at 0 with toAddress focused.
        /// </summary>
        private int focusedIndex;
        private ProtoControl[] controls;

        /// <summary>
        /// The job from the last Evaluate call, which each new call overwrites; Cancel uses it.
        /// </summary>
        private Job j;

        #region --Getters and setters--

        public override string Name
        {
            get { return "Send Mail"; }
        }

        public override bool SavesSession
        {
            get { return false; }
        }

        public override bool GoBackToPrevTab
        {
            get { return true; }
        }

        #endregion

        public MailView()
        {
            sending = false;
            toAddress = new ProtoInputControl(new Point(100, 40), "promptValue", "highlighted");
            topic = new ProtoInputControl(new Point(100, 60), "promptValue", "highlighted");
            text = new TextBox(new Point(30, 90), "foreground");

            controls = new ProtoControl[] { toAddress, topic, text };
            toAddress.Focused = true;
            focusedIndex = 0;
        }

        /// <summary>
        /// Clears the old flag before setting the new one, so exactly one control stays focused. i
        /// must lie in 0..controls.Length-1, because nothing here checks it.
        /// </summary>
        public void FocusIndex(int i)
        {
            controls[focusedIndex].Focused = false;
            focusedIndex = i;
            controls[focusedIndex].Focused = true;
        }

        public override void DrawView(Graphics g)
        {
            if (sending)
            {
                GuiManager.Layout.DrawLabel(g, "Please wait while sending...", GuiManager.Theme.Fonts["promptValue"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], 50, 50);
                return;
            }
            if (error)
            {
                GuiManager.Layout.DrawLabel(g, "Blah! Amm... error? or something...", GuiManager.Theme.Fonts["promptValue"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], 50, 50);
                return;
            }

            GuiManager.Layout.DrawLabel(g, "To:", GuiManager.Theme.Fonts["promptValue"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], 30, 40);
            GuiManager.Layout.DrawLabel(g, "Topic:", GuiManager.Theme.Fonts["promptValue"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], 30, 60);

            toAddress.Draw(g);
            topic.Draw(g);
            text.Draw(g);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            error = false;
            bool handled = base.ProcessKey(key);
            if (!handled)
            {
                // Wraps forward: with three controls, Down at index 2 gives (2+1)%3 = 0.
                if (key.Key == Keys.Tab || key.Key == Keys.Down)
                    FocusIndex((focusedIndex + 1) % controls.Length);
                else if (key.Key == Keys.Up)
                {
                    // Wraps backward: Up at index 0 gives -1, which becomes controls.Length-1 = 2.
                    int index = focusedIndex - 1;
                    if (index < 0)
                        index = controls.Length - 1;
                    FocusIndex(index);
                }
                else if (key.Ctrl && key.Key == Keys.Return)
                    Evaluate();
                else
                    handled = controls[focusedIndex].ProcessKey(key);
            }
            return handled;
        }

        public void Evaluate()
        {
            j = new Job(this.Module.Name, "Sending mail...", "desc", true, delegate(Job job)
            {
                try
                {
                    MailMessage m = new MailMessage();
                    // "a@x;b@y,c@z" gives three recipients, and empty pieces from doubled or
                    // trailing separators are dropped. If no recipient is left, Send throws, and
                    // the catch below handles it.
                    foreach (string address in toAddress.Text.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        m.To.Add(address);
                    }
                    // The sender is a fixed address and is not taken from the form.
                    m.From = new MailAddress("mailer@mail.example");
                    m.Body = text.Text;
                    m.IsBodyHtml = false;
                    m.Subject = topic.Text;

                    // Port 587 with EnableSsl upgrades the connection with STARTTLS. Send blocks
                    // for at most 10000 ms, and no credentials are set in this code.
                    SmtpClient c = new SmtpClient();
                    c.EnableSsl = true;
                    c.Timeout = 10000;
                    c.Host = "smtp.gmail.com";
                    c.Port = 587;

                    c.Send(m);
                }
                catch (Exception exc)
                {
                    // Any failure, whether from a bad address or from Send, ends here; the message
                    // goes to Engine.Message.
                    error = true;
                    Engine.Message = "Failed to send mail: " + exc.Message;
                }
                finally
                {
                    sending = false;
                }
            });

            sending = true;
            JobManager.StartNewJob(j);
        }

        /// <summary>
        /// Does nothing if Evaluate has never run.
        /// </summary>
        public void Cancel()
        {
            if (j != null)
                j.Kill(true);
        }

    }
}
