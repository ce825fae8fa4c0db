/*
 * Lists this machine's network details in a tab. The constructor starts a background job that
 * resolves the host name and its addresses, then walks every non-loopback adapter and adds its
 * status, DHCP and DNS servers, DNS suffix and colon-separated hardware address as "name -> value"
 * rows. The rows live in an element list whose SyncObject is locked both by the job and by the
 * drawing and mouse handlers. Key presses go first to the list, then to the command line, whose
 * text filters the rows. CopyValue puts the value half of the selected rows on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Proto;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net;

namespace Proto.Plugins.NetworkMastah
{
    class NetworkMastahView : Tab
    {
        private Core.Controls.ElementList elementList = new Core.Controls.ElementList();
        private Core.Controls.CommandLine cmdLine = new Core.Controls.CommandLine();
        private Core.Job j;

        public override string Name
        {
            get
            {
                return "Network Mastah";
            }
        }

        public override bool SavesSession
        {
            get
            {
                return false;
            }
        }
        public override bool GoBackToPrevTab
        {
            get
            {
                return false;
            }
        }

        public NetworkMastahView()
        {
            // The job populates the list once. Cancellation and thread aborts end it silently,
            // while any other exception stops population and shows its message in the engine
            // status.
            j = new Proto.Core.Job(Module.Name, "Populating network mastah", "desc", false, delegate(Core.Job job)
            {
                try
                {
                    string hostName = Dns.GetHostName();
                    lock (elementList.SyncObject)
                    {
                        this.elementList.AddElement(new Proto.Core.Controls.ListElement(string.Format("{0} -> {1}", "Hostname", hostName), "c:\\", ListElementType.Directory));
                        this.elementList.ApplyFilter("");
                    }
                    foreach (IPAddress address in Dns.GetHostAddresses(hostName))
                        AddProperty("Ip " + GetAdressVersion(address), address.ToString());

                    // Loopback adapters are skipped. Every other adapter is listed whether or not
                    // it is up, with its operational status in parentheses after its name.
                    foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
                        if (iface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            IPInterfaceProperties properties = iface.GetIPProperties();
                            AddProperty("Interface", string.Format("{0}({1})", iface.Name, iface.OperationalStatus));
                            foreach (IPAddress address in properties.DhcpServerAddresses)
                                AddProperty("    Dhcp" + GetAdressVersion(address), address.ToString());

                            foreach (IPAddress address in properties.DnsAddresses)
                                AddProperty("    DNS" + GetAdressVersion(address), address.ToString());

                            // The suffix row is added only when the adapter reports a non-empty
                            // suffix.
                            if (properties.DnsSuffix != "")
                                AddProperty("    DNS Suffix", properties.DnsSuffix);

                            string mac = iface.GetPhysicalAddress().ToString().ToLower();
                            // Colons are inserted from the right end backwards so that earlier
                            // positions are not shifted. For example, "001a2b3c4d5e" (12
                            // characters) gets colons at 10, 8, 6, 4 and 2, giving
                            // "00:1a:2b:3c:4d:5e". An empty address skips the loop and stays
                            // empty.
                            for (int i = mac.Length - 2; i > 0; i -= 2)
                                mac = mac.Insert(i, ":");

                            AddProperty("    MAC Address", mac);
                        }
                }
                catch (OperationCanceledException)
                { }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    Core.Engine.Message = ex.Message;
                }
            });

            // Population starts as soon as the view is constructed, so rows can arrive while the
            // tab is already being drawn.
            Core.JobManager.StartNewJob(j);
        }

        public override void MouseWheelMove(int delta)
        {
            lock (elementList.SyncObject)
            {
                this.elementList.MouseWheelMove(delta);
            }
        }

        public override void MouseDown(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            lock (elementList.SyncObject)
            {
                this.elementList.MouseDown(mouseButtons, x, y, clicks);
            }
        }

        /// <summary>
        /// Returns " v6" when the address family's name contains "v6" in any case, as
        /// InterNetworkV6 does, and " v4" for every other family. The leading space is included so
        /// that callers can append the result directly.
        /// </summary>
        private string GetAdressVersion(IPAddress address)
        {
            string family = address.AddressFamily.ToString();
            string version = " v6";
            if (!family.ToLower().Contains("v6"))
                version = " v4";

            return version;
        }

        private void AddProperty(string name, string value)
        {
            // Held while adding so that the background job never changes the list while it is
            // being drawn or handling the mouse.
            lock (elementList.SyncObject)
            {
                this.elementList.AddElement(new Proto.Core.Controls.ListElement(string.Format("{0} -> {1}", name, value), "c:\\", ListElementType.Directory));
                this.elementList.ApplyFilter("");
            }
        }

        /// <summary>
        /// If the view is collected before population finishes, the still-running job is killed.
        /// </summary>
        ~NetworkMastahView()
        {
            if (!j.Finished) j.Kill(true);
        }

        public override void DrawView(Graphics g)
        {
            lock (elementList.SyncObject)
            {
                this.elementList.Draw(g);
            }
            // The command line is drawn outside the lock because the job never touches it.
            this.cmdLine.DrawCommandLine(g);
        }

        public void CopyValue()
        {
            List<string> list = new List<string>();
            foreach (ListElement elem in elementList.SelectedElements)
            {
                // Each row reads "name -> value", so the second piece after splitting on " -> " is
                // the value; a row "    MAC Address -> 00:1a:2b:3c:4d:5e" copies
                // "00:1a:2b:3c:4d:5e". The values are joined one per line, and the selection is
                // then cleared.
                string value = elem.Name.Split(new string[] { " -> " }, StringSplitOptions.None)[1];
                list.Add(value);
            }

            elementList.DeselectAll();
            Engine.OS.ClipboardSetText(string.Join(Environment.NewLine, list.ToArray()));
            Proto.Core.Engine.Message = "Value copied";
        }

        /// <summary>
        /// Keys go to the base tab first, then to the element list, then to the command line. The
        /// list is refiltered with the command line's current text only when the command line
        /// consumes a key, so the filter follows typing.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
                return true;

            bool handled = false;
            //handle ElementList keys
            handled = this.elementList.ProcessKey(key);

            //handle CommandLine keys
            if (!handled)
            {
                handled = this.cmdLine.ProcessKey(key);
                if (handled == true)
                    this.elementList.ApplyFilter(cmdLine.Text);
            }

            return handled;
        }
    }
}
