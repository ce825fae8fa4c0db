/*
 * Shows and edits the properties of one or more file-manager entries at once: three date fields,
 * twelve attribute check boxes, a file-type row and the total size. When several entries are
 * selected, each date and attribute is merged across them, so values that differ show as "*" or an
 * indeterminate box, and saving writes back only what the user changed from that merged snapshot.
 * Two background jobs run beside the UI thread: one sums sizes into a volatile string, and the
 * other fetches a description of the shared extension from a web service and switches the prompt
 * to a read-only key/value list guarded by synchInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using System.Windows.Forms;
using System.Media;
using System.Linq;
using FriendlyDateTimeParser;

namespace Proto.Plugins.FileManager
{
    class ModifiyPropertiesPrompt : Prompt
    {
        /// <summary>
        /// Lock object shared by the UI thread (DrawView, ProcessKey) and the extension-info job
        /// for reading and writing InfoVisible and info.
        /// </summary>
        object synchInfo = new object();
        List<ListElement> elementsToModify;
        volatile String sizeNfo;
        /// <summary>
        /// Records which attributes have already been read from a first element, so GetAttribute
        /// can tell the first element from the ones that follow.
        /// </summary>
        Dictionary<FileAttributes, int> attributesSet = new Dictionary<FileAttributes, int>();
        /// <summary>
        /// Current text of the three date fields in the order creation, modification, access;
        /// rewritten from the controls on every save.
        /// </summary>
        string[] dates;
        /// <summary>
        /// Merged dates as first shown; a field is written back only when its text no longer equals
        /// this snapshot.
        /// </summary>
        string[] originalDates;
        CheckBoxControl[] attributesControls;
        ProtoInputControl[] datesControls;
        /// <summary>
        /// Singleline makes the dot span newlines, so this takes the whole extended-info div up to
        /// the first closing div that is followed by a blank line.
        /// </summary>
        internal static string GetDataRegex = "<div id=\"extended-info\">.+?</div>\\n\\n";
        /// <summary>
        /// Group 1 is the bold label and group 2 the text after it up to the next div tag, so
        /// "&lt;strong&gt;Type&lt;/strong&gt; Text&lt;/div&gt;" gives key "Type" and value " Text".
        /// </summary>
        internal static string TrimDataRegex = "<strong>(.+?)</strong>(.+?)</?div>";
        string desc = "";
        string dateFormat = "HH:mm dd/MM/yyyy";
        Job calculateSize;
        Job getExtensionInfo;
        /// <summary>
        /// Key/value rows from the web job; null until the first download finishes, and replaced
        /// whole rather than edited so readers under the lock see a complete list.
        /// </summary>
        List<KeyValuePair<string, string>> info;
        bool infoVisible;
        bool InfoVisible
        {
            get
            {
                return infoVisible;
            }
            // Setting this hides every tab control while the info list is shown and shows them
            // again on return, so the date fields and check boxes neither draw nor take focus in
            // info mode.
            set
            {
                infoVisible = value;
                foreach (ProtoControl control in tabControls)
                {
                    control.Visible = !value;
                }
            }
        }
        /// <summary>
        /// Highlighted row of the info list, moved by Up/Down and read by ctrl+C.
        /// </summary>
        int infoIndex;
        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// The two builders must run before their arrays are added to tabControls; dates go first,
        /// so focus order runs through the three dates and then the check boxes, and the first date
        /// field starts focused.
        /// </summary>
        public ModifiyPropertiesPrompt(Tab v, List<ListElement> elements)
            :base(v)
        {
            v.Message = "Press ctrl+s to save changes, ctrl+shift+s to save non-recurrent";
            isUpdating = false;
            elementsToModify = elements;
            GetAttributesInfo(elements);
            GetDatesInfo(elements);
            tabControls.AddRange(datesControls);
            tabControls.AddRange(attributesControls);
            FocusControl(datesControls[0]);
            CalculateSize();
        }

        private void GetAttributesInfo(List<ListElement> elements)
        {
            int startX = 140;
            int startY = 50;

            int height = 25;

            int i = 0;
            startX = 380;
            startY = 55 + height;
            i = 0;
            // Check boxes form three columns of four, 150 pixels apart from x=380, with rows at
            // y=80, 105, 130 and 155.
            CheckBoxControl archive = new CheckBoxControl("archive", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl hidden = new CheckBoxControl("hidden", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl readOnly = new CheckBoxControl("read only", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl system = new CheckBoxControl("system", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");

            i = 0;
            startX += 150;
            CheckBoxControl temporary = new CheckBoxControl("temporary", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl compressed = new CheckBoxControl("compressed", false, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            // The last six boxes are built with true instead of false; these are the attributes
            // that UpdateElementInfo never writes back.
            CheckBoxControl directory = new CheckBoxControl("directory", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl encrypted = new CheckBoxControl("encrypted", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");

            i = 0;
            startX += 150;
            CheckBoxControl notIndexed = new CheckBoxControl("not indexed", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl offline = new CheckBoxControl("offline", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl reparsePoint = new CheckBoxControl("reparse point", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");
            CheckBoxControl sparseFile = new CheckBoxControl("sparse file", true, new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "foreground");

            attributesControls = new CheckBoxControl[]{archive, hidden, readOnly, system, temporary, compressed, directory, encrypted, notIndexed, offline, reparsePoint, sparseFile};
            // Each element's attributes are folded into the box states, so after the loop a box is
            // checked or unchecked only if every element agreed.
            foreach (ListElement item in elements)
            {
                DriveElement drive = item.GetDriveElement();
                archive.State = GetAttribute(drive, FileAttributes.Archive, archive.State);
                hidden.State = GetAttribute(drive, FileAttributes.Hidden, hidden.State);
                readOnly.State = GetAttribute(drive, FileAttributes.ReadOnly, readOnly.State);
                system.State = GetAttribute(drive, FileAttributes.System, system.State);
                temporary.State = GetAttribute(drive, FileAttributes.Temporary, temporary.State);
                compressed.State = GetAttribute(drive, FileAttributes.Compressed, compressed.State);
                directory.State = GetAttribute(drive, FileAttributes.Directory, directory.State);
                encrypted.State = GetAttribute(drive, FileAttributes.Encrypted, encrypted.State);
                notIndexed.State = GetAttribute(drive, FileAttributes.NotContentIndexed, notIndexed.State);
                offline.State = GetAttribute(drive, FileAttributes.Offline, offline.State);
                reparsePoint.State = GetAttribute(drive, FileAttributes.ReparsePoint, reparsePoint.State);
                sparseFile.State = GetAttribute(drive, FileAttributes.SparseFile, sparseFile.State);
            }
        }
        /// <summary>
        /// Size display reads "calculating..." until the background job replaces sizeNfo; DrawView
        /// reads the field on each paint, so the new text appears on the next redraw.
        /// </summary>
        void CalculateSize()
        {
            sizeNfo = "calculating...";
            calculateSize = new Job(owner.Module.Name, "Calculating directory size", "desc", false, SumSizes);
            JobManager.StartNewJob(calculateSize);
        }
        /// <summary>
        /// Sums in decimal across all selected elements, then formats the result as a readable size
        /// followed by the exact byte count in parentheses.
        /// </summary>
        void SumSizes(Job job)
        {
            decimal size = 0;
            foreach (ListElement item in elementsToModify)
            {
                size += item.GetDriveElement().Size;
            }

            lock (sizeNfo)
            {
                sizeNfo = String.Format("{0} ({1} bytes)", Utils.SizeToString(size), size);
            }
        }
        /// <summary>
        /// The first element seen for an attribute sets the state directly; later ones keep it only
        /// if they agree. Example: hidden, hidden, not hidden gives Checked, Checked, then
        /// Indeterminate, and once Indeterminate neither match holds, so the box stays that way.
        /// </summary>
        CheckState GetAttribute(DriveElement d, FileAttributes fileAttribute, CheckState checkState)
        {
            bool hasAttribute = !((d.Attributes & fileAttribute) == 0);
            if (!attributesSet.ContainsKey(fileAttribute))
            {
                attributesSet[fileAttribute] = 1;
                return hasAttribute ? CheckState.Checked : CheckState.Unchecked;
            }
            else
            {
                if (checkState == CheckState.Checked && hasAttribute)
                    return CheckState.Checked;
                if (checkState == CheckState.Unchecked && !hasAttribute)
                    return CheckState.Unchecked;
                return CheckState.Indeterminate;
            }

        }
        private void GetDatesInfo(List<ListElement> elements)
        {
            int startX = 140;
            int startY = 102;

            int height = 27;

            int i = 0;
            // Date fields sit at x=140 and y=102, 129 and 156, beside the Created, Modified and
            // Accessed labels that DrawView paints.
            ProtoInputControl creationDate = new ProtoInputControl(new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "highlighted");
            ProtoInputControl lastModification = new ProtoInputControl(new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "highlighted");
            ProtoInputControl lastAccessed = new ProtoInputControl(new System.Drawing.Point(startX, height * i++ + startY), "monospaced", "highlighted");

            int propertiesCount = 3;
            dates = new String[propertiesCount];
            originalDates = new string[dates.Length];
            foreach (ListElement item in elements)
            {
                DriveElement drive = item.GetDriveElement();
                // Each date is formatted as hours:minutes day/month/year before merging, so two
                // files that differ only by seconds count as equal.
                creationDate.Text = dates[0] = GetDate(dates[0], drive.CreationDate.ToString(dateFormat));
                lastModification.Text = dates[1] = GetDate(dates[1], drive.LastModification.ToString(dateFormat));
                lastAccessed.Text = dates[2] = GetDate(dates[2], drive.LastAccessed.ToString(dateFormat));
            }
            // The snapshot is taken after merging, so a field left at "*" still equals its
            // original and each file keeps its own date.
            Array.Copy(dates, originalDates, dates.Length);
            datesControls = new ProtoInputControl[] { creationDate, lastModification, lastAccessed };
        }
       
      
        /// <summary>
        /// Merges one element's date into the running value: the first element (null) or a matching
        /// date passes through, and any mismatch yields "*". Once "*" is set it never equals a real
        /// date, so it stays.
        /// </summary>
        string GetDate(string setDate, string newDate)
        {
            if (String.IsNullOrEmpty(setDate) || setDate == newDate)
                return newDate;
            return "*";
        }

        public override void DrawView(System.Drawing.Graphics g)
        {
            base.DrawView(g);
            // InfoVisible is copied under the lock once, so the rest of the paint uses a single
            // consistent mode even if the web job flips it meanwhile.
            bool infoVisible;
            lock (synchInfo)
            {
                infoVisible = InfoVisible;
            }
            if (!infoVisible)
            {
                // Labels sit at x=35 with values at x=140, in rows 25 pixels apart starting at
                // y=50.
                int startX = 35;
                int labelWidth = 140;

                int startY = 50;
                int height = 25;

                int i = 0;

                GuiManager.Layout.DrawLabel(g, "File type", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], startX, height * i + startY);
                GuiManager.Layout.DrawLabel(g, desc, GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], labelWidth, height * i + startY);

                i++;
                GuiManager.Layout.DrawLabel(g, "Size", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], startX, height * i + startY);
                GuiManager.Layout.DrawLabel(g, sizeNfo, GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], labelWidth, height * i + startY);

                i++;
                // The Created, Modified and Accessed rows draw only labels; their values come from
                // the date input controls drawn by the base class.
                GuiManager.Layout.DrawLabel(g, "Created", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], startX, height * i++ + startY);
                GuiManager.Layout.DrawLabel(g, "Modified", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], startX, height * i++ + startY);
                GuiManager.Layout.DrawLabel(g, "Accessed", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], startX, height * i++ + startY);
                return;
            }

            lock (synchInfo)
            {
                // Info mode is entered before the download starts, so a wait message is shown
                // centred until the job assigns info.
                if (info == null) 
                {
                    GuiManager.Layout.DrawLabel(g, "Please wait while downloading data", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], GuiManager.GetMainWindowRect().Width / 2, GuiManager.GetMainWindowRect().Height / 2, TextAlign.Center);
                    return;
                }
            }

            int startXD = 35;
            int labelWidthD = 200;

            int startYD = 50;
            int heightD = 25;

            int iD = 0;

            var fontD = GuiManager.Theme.Fonts["file"];
            var fgDBrush = GuiManager.Theme.Brushes["foreground"];
            var bgDBrush = GuiManager.Theme.Brushes["background"];
            var highBrush = GuiManager.Theme.Brushes["highlighted"];
            iD = 0;
            foreach (KeyValuePair<string, string> keyValue in info)
            {
                GuiManager.Layout.DrawLabel(g, keyValue.Key, fontD, fgDBrush, bgDBrush, startXD, heightD * iD + startYD);
                // Only the value column of the row at infoIndex uses the highlighted brush.
                GuiManager.Layout.DrawLabel(g, keyValue.Value, fontD, iD == infoIndex ? highBrush : fgDBrush, bgDBrush, labelWidthD, heightD * iD + startYD);
                iD++;
            }
        }

        /// <summary>
        /// Kills whichever background jobs are still running, so the size or extension job does not
        /// continue after the prompt is gone.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
            if (calculateSize != null && !calculateSize.Finished)
                calculateSize.Kill(false);
            if (getExtensionInfo != null && !getExtensionInfo.Finished)
                getExtensionInfo.Kill(false);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            // the prompt's own ctrl keys (ctrl S, ctrl I, ctrl C) would be typed into the date field
            if (key.Key != Keys.Escape && !(key.Ctrl && key.Key != Keys.Back))
            {
                // Escape and ctrl combinations other than ctrl+Backspace skip the base handler and
                // reach the checks below.
                if (base.ProcessKey(key))
                    return true;
            }
            if (key.Key == Keys.Down)
            {
                if (InfoVisible)
                {
                    // The info cursor is limited to rows 0 to 3, whatever the length of the list.
                    if (infoIndex < 3)
                    {
                        infoIndex++;
                    }
                }
                else
                {
                    FocusNextControl();
                }
                return true;
            }
            if (key.Key == Keys.Up)
            {
                if (InfoVisible)
                {
                    if (infoIndex > 0)
                    {
                        infoIndex--;
                    }
                }
                else
                {
                    FocusPrevControl();
                }
                return true;
            }
            // Escape leaves info mode first and closes the prompt only on a second press.
            if (key.Key == Keys.Escape)
            {
                if (InfoVisible)
                {
                    InfoVisible = false;
                }
                else
                {
                    Close();
                }
                return true;
            }
            // Info is fetched only when every selection shares one extension, compared in lower
            // case, so "a.TXT" and "b.txt" qualify. info is not cleared here, so a list from an
            // earlier request stays on screen until the new one is assigned.
            if (key.ToString() == "ctrl I" && !InfoVisible)
            {
                string ext = PathOperator.GetExtension(elementsToModify[0].Name).ToLower();
                if (elementsToModify.TrueForAll(e => PathOperator.GetExtension(e.Name).ToLower() == ext))
                {
                    getExtensionInfo = new Job("x", "Getting ext info", "", job => GetInfoFromWWW(ext));
                    JobManager.StartNewJob(getExtensionInfo);
                }
                else
                {
                    Engine.Message = "You've selected multiple files with different extensions - can't proceed";
                }
                return true;
            }
            if (key.ToString() == "ctrl C")
            {
                if (InfoVisible)
                {
                    // ctrl+C outside info mode falls through to the later checks; inside it, the
                    // key is used up even when there is no row to copy.
                    if (info == null || infoIndex >= info.Count)
                    {
                        return true;
                    }
                    Engine.OS.ClipboardSetText(info[infoIndex].Value);
                    Engine.Message = "Info copied to clipboard";
                    return true;
                }
            }
            if (key.Ctrl && key.Key == Keys.S)
            {
                // isUpdating stops a second save from starting while one is running; it is set
                // here on the UI thread and cleared by the job itself.
                if (!isUpdating && !InfoVisible)
                {
                    isUpdating = true;
                    SaveNewInfo();
                    return true;
                }
            }
            return false;
        }
        bool isUpdating;
        private void SaveNewInfo()
        {
            // The finally block clears isUpdating even if updating an element throws, so later
            // saves are not blocked; elements after the failing one are not processed.
            Job job = new Job(owner.Module.Name, "Updating properties", "", true, j =>
            {
                try
                {
                    foreach (ListElement item in elementsToModify)
                    {
                        UpdateElementInfo(item);
                    }
                }
                finally
                {
                    isUpdating = false;
                }
            });

            JobManager.StartNewJob(job);
        }
        /// <summary>
        /// Applies the edited fields to one element: each date is parsed only if its text changed,
        /// with the element's current date passed alongside, and the first six check boxes are
        /// mapped to the attributes listed below.
        /// </summary>
        private void UpdateElementInfo(ListElement l)
        {
            DriveElement drive = l.GetDriveElement();
            for (int i = 0; i < datesControls.Length; i++)
            {

                // Re-reads the fields for every element; the text is the same each time because
                // the user cannot edit during the job.
                dates[i] = datesControls[i].Text;
            }
            if (dates[0] != originalDates[0])
            {
                drive.CreationDate = DateTimeParser.Parse(dates[0], drive.CreationDate);
            }
            if (dates[1] != originalDates[1])
            {
                drive.LastModification = DateTimeParser.Parse(dates[1], drive.LastModification);
            }
            if (dates[2] != originalDates[2])
            {
                drive.LastAccessed = DateTimeParser.Parse(dates[2], drive.LastAccessed);
            }
            // the first six check boxes are the attributes that can be changed
            FileAttributes[] editable = { FileAttributes.Archive, FileAttributes.Hidden, FileAttributes.ReadOnly, FileAttributes.System, FileAttributes.Temporary, FileAttributes.Compressed };
            // Starts from the element's own attributes, so indeterminate boxes and the six
            // attributes not listed leave those bits as they are. Example: an Archive-only file
            // with Hidden checked becomes Archive|Hidden and is written.
            FileAttributes attributes = drive.Attributes;
            for (int i = 0; i < editable.Length; i++)
            {
                if (attributesControls[i].State == CheckState.Checked)
                    attributes |= editable[i];
                else if (attributesControls[i].State == CheckState.Unchecked)
                    attributes &= ~editable[i];
            }
            // Skips the file-system call when nothing changed.
            if (attributes != drive.Attributes)
                File.SetAttributes(drive.Path, attributes);
        }

        /// <summary>
        /// Runs on the job thread. Info mode is switched on before the request so the wait message
        /// appears, then the page is fetched and narrowed to the extended-info block, and each bold
        /// label with its text becomes a row.
        /// </summary>
        private void GetInfoFromWWW(string extension)
        {
            lock (synchInfo)
            {
                InfoVisible = true;
            }
            try
            {
                string url = String.Concat(@"http://filext.com/file-extension/", Uri.EscapeUriString(extension));
                string reportInfo = ProtoWebRequest.Get(url);
                Regex dataRegex = new Regex(GetDataRegex, RegexOptions.Singleline);
                string data = dataRegex.Match(reportInfo).Value;
                Regex trimRegex = new Regex(TrimDataRegex, RegexOptions.Singleline);
                // Rows whose matched text contains "related" or "company" in any letter case are
                // dropped.
                string trimpattern = "Related/Company";
                string[] skipInfo = trimpattern.Split('/');
                List<KeyValuePair<string, string>> newInfo = new List<KeyValuePair<string, string>>();
                foreach (Match m in trimRegex.Matches(data))
                {
                    List<string> ignoreInfo = skipInfo.ToList();
                    if (ignoreInfo.TrueForAll(st => !m.Value.ToLower().Contains(st.ToLower())))
                    {
                        newInfo.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                    }
                }
                lock (synchInfo)
                {
                    info = newInfo;
                }
            }
            catch 
            {
                lock (synchInfo)
                {
                    InfoVisible = false;
                }
                Engine.Message = "Failed to retrive info about extension from web";
            }
        }
    }
}
