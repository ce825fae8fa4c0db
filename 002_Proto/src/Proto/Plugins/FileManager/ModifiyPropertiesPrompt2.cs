/*
 * Shows the dates, total size and file attributes of one or more list elements as rows of an
 * ElementList that the keyboard can filter and edit. The constructor reads each element through
 * DriveElement. The first element creates the rows, and each later one merges into them: any date
 * or attribute row whose value differs becomes "*", and its size is added to the total. Rows sit
 * at fixed indices (Created, Modified and Accessed at 0 to 2, size at 3, attributes from 4), and
 * SpacePressed and HandleDateChange find rows by those indices. Each row keeps its raw value in
 * Path and its display text in Name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Proto.Core;
using Proto.Core.Utilities;
using Proto.Core.Controls;
using System.Text.RegularExpressions;
using System.IO;

namespace Proto.Plugins.FileManager
{
    class ModifiyPropertiesPrompt2 : Prompt
    {
        private ElementList list;
        private CommandLine cmd;

        private List<ListElement> elemnetsToModify;
        /// <summary>
        /// Current text of each date row, indexed by DateElements. An entry is null until its row
        /// exists, and afterwards holds a date in dateFormat or "*".
        /// </summary>
        private string[] originalDates;
        /// <summary>
        /// Attributes of the element being merged, set before each round of ConfigAttribute calls.
        /// </summary>
        private FileAttributes originalAttributes;

        private bool isUpdating;

        /// <summary>
        /// The values double as the row indices of the three date rows.
        /// </summary>
        enum DateElements
        {
            Created,
            Modified,
            Accessed,
        }

        public override string Description
        {
            get 
            {
                return "";
            }
        }

        /// <summary>
        /// Used both to write the date rows and to ParseExact them, so a row's Path must stay in
        /// this format or be "*".
        /// </summary>
        private string dateFormat = "HH:mm dd/MM/yyyy";

        public ModifiyPropertiesPrompt2(Tab v, List<ListElement> elements) :
            base(v)
        {
            list = new ElementList();
            cmd = new CommandLine();

            elemnetsToModify = elements;
            isUpdating = false;

            originalDates = new string[3];
            // Dates are configured first and in enum order. This puts the date rows at indices 0
            // to 2 and the size row at 3, the order that GetDateElement and SpacePressed depend
            // on.
            foreach (ListElement elm in elements)
            {
                DriveElement drvElm = new DriveElement(elm.Path);

                ConfigDate(DateElements.Created, drvElm.CreationDate);
                ConfigDate(DateElements.Modified, drvElm.LastModification);
                ConfigDate(DateElements.Accessed, drvElm.LastAccessed);

                ConfigSize(drvElm);

                originalAttributes = drvElm.Attributes;

                ConfigAttribute("Archive", FileAttributes.Archive);
                ConfigAttribute("Compressed", FileAttributes.Compressed);
                ConfigAttribute("Directory", FileAttributes.Directory);
                ConfigAttribute("Encrypted", FileAttributes.Encrypted);
                ConfigAttribute("Hidden", FileAttributes.Hidden);
                ConfigAttribute("NotContentIndexed", FileAttributes.NotContentIndexed);
                ConfigAttribute("Offline", FileAttributes.Offline);
                ConfigAttribute("ReadOnly", FileAttributes.ReadOnly);
                ConfigAttribute("ReparsePoint", FileAttributes.ReparsePoint);
                ConfigAttribute("SparseFile", FileAttributes.SparseFile);
                ConfigAttribute("System", FileAttributes.System);
                ConfigAttribute("Temporary", FileAttributes.Temporary);
            }

            // An empty filter shows all rows.
            list.ApplyFilter("");
        }

        /// <summary>
        /// Finds the size row by name. The first element creates it with its byte count in Path,
        /// and each later element adds its size to that count. Example: sizes of 1024 and 2048
        /// bytes give a Path of "3072".
        /// </summary>
        void ConfigSize(DriveElement l)
        {
            string name = "Size: ";

            ListElement totalSizeElm = list.FindNameLike(name);
            if (totalSizeElm == null)
            {
                decimal size = l.Size;
                totalSizeElm = new ListElement(name + Utils.SizeToString(size) + " (" + size + " bytes)", size.ToString(), ListElementType.Directory);
                // Path is parsed with Decimal.Parse when the next element is merged, so
                // backslashes are removed.
                totalSizeElm.Path = totalSizeElm.Path.Replace("\\", "");
               
                list.AddElement(totalSizeElm);
            }
            else
            {
                decimal totalSize = Decimal.Parse(totalSizeElm.Path);
                totalSize += l.Size;
                totalSizeElm.Name = name + Utils.SizeToString(totalSize);
                totalSizeElm.Path = totalSize.ToString();
            }
        }

        /// <summary>
        /// The first element adds a row such as "Hidden: True" with Path "True". A later element
        /// whose flag differs turns it into "Hidden: *" with Path "*", and since "*" never equals
        /// "True" or "False", the row stays mixed.
        /// </summary>
        void ConfigAttribute(string attribute, FileAttributes fileattribute)
        {
            ListElement elm = list.FindNameLike(attribute);

            bool isAttributeSet = (originalAttributes & fileattribute) != 0;

            if (elm == null)
            {
                {
                    elm = new ListElement(attribute + ": " + isAttributeSet, isAttributeSet.ToString(), ListElementType.File);
                    elm.Path = elm.Path.Replace("\\", "");
                    list.AddElement(elm);
                }
            }
            else
            {
                if (elm.Path.ToString() != isAttributeSet.ToString())
                {
                    elm.Name = attribute + ": *";
                    elm.Path = "*";
                }
            }
        }

        /// <summary>
        /// For the first element, a blank row is added and filled by UpdateDate. For later
        /// elements, the row is compared with this element's date as text, and any difference marks
        /// it "*" through DateTime.MinValue. Example: "10:00 01/02/2020" against "11:00 01/02/2020"
        /// gives "Modified @ *".
        /// </summary>
        private void ConfigDate(DateElements d, DateTime date)
        {
            int index = (int)d;

            if (originalDates[index] == null)
            {
                ListElement elm = new ListElement();
                elm.Type = ListElementType.Directory;

                list.AddElement(elm);
                UpdateDate(d, date);
            }
            else
            {
                ListElement elm = GetDateElement(d);

                if (elm.Path != date.ToString(dateFormat))
                {
                    UpdateDate(d, DateTime.MinValue);
                }
            }
        }

        #region Form methods
        public override void DrawView(System.Drawing.Graphics g)
        {
            base.DrawView(g);
            list.Draw(g);
            cmd.DrawCommandLine(g);
        }

        #endregion

        #region Events handlers
        protected override void OnClose()
        {
            base.OnClose();
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key) == true)
            {
                return true;
            }

            if (key.Key == Keys.Space)
            {
                SpacePressed();
                return true;
            }

            bool pressed = false;

            if (key.Key != Keys.Left && key.Key != Keys.Right)
            {
                pressed = cmd.ProcessKey(key);
            }

            if (pressed == true)
            {
                list.ApplyFilter(cmd.Text);
            }
            else
            {
                pressed = list.ProcessKey(key);
                if (pressed == false)
                {
                    pressed = base.ProcessKey(key);
                }
            }

            if (key.ToString() == "ctrl I")
            {
                if (elemnetsToModify[0].Type == ListElementType.File)
                {
                    try
                    {
                        System.Diagnostics.Process.Start(string.Format("http://filext.com/file-extension/{0}",
                                                                       Path.GetExtension(elemnetsToModify[0].Path)));
                    }
                    catch
                    {
                        Engine.Message = "Failed to open browser";
                    }
                }
                else
                {
                    Engine.Message = "";
                }
            }
            else if (key.Key == Keys.Return)
            {
                if (isUpdating == true)
                {
                    return pressed;
                }
            }

            return pressed;
        }

        /// <summary>
        /// Space on a date row opens a Prompt given the row's current value, and the answer goes to
        /// HandleDateChange. The size row at index 3 ignores Space. On an attribute row Space flips
        /// the flag: "*" becomes True, and "Hidden: False" becomes "Hidden: True".
        /// </summary>
        private void SpacePressed()
        {
            if (list.HasSelectedElements == false)
            {
                return;
            }

            if (list.HighlightedElmIndex == 0 ||
                list.HighlightedElmIndex == 1 ||
                list.HighlightedElmIndex == 2)
            {
                Prompt p = new Prompt(owner, "Please provide new date (dd/MM/yy) or relative (-2 days + 3 sec)",
                                        list.HighlightedElement.Path,
                                        HandleDateChange);
                p.TextInBackground = "enter date";
            }
            else if (list.HighlightedElmIndex > 3)
            {
                bool isSet;
                if (list.HighlightedElement.Path == "*")
                {
                    isSet = true;
                    list.HighlightedElement.Name = list.HighlightedElement.Name.Replace("*", isSet.ToString());
                }
                else
                {
                    isSet = !Boolean.Parse(list.HighlightedElement.Path);
                    list.HighlightedElement.Name = list.HighlightedElement.Name.Replace((!isSet).ToString(), isSet.ToString());
                }

                list.HighlightedElement.Path = isSet.ToString();
            }
        }

        void IsDateValid(string newDate)
        {
            Regex regex = new Regex("^\\*?(:?\\s*[+-]*\\d+\\s*\\w+)*$");
        }

        /// <summary>
        /// Applies the prompt answer to the highlighted date row in three passes over the same
        /// text: an absolute date, then a time, then a relative amount. Each pass starts from the
        /// row's current value, or from DateTime.MinValue when the row is "*". An answer of "*"
        /// leaves the row alone, and an invalid day, month or time only posts a message.
        /// </summary>
        private void HandleDateChange(IPrompt p)
        {
            Prompt pro = p as Prompt;
            string newDate = pro.Value;
            newDate = newDate.Trim();

            if (newDate == "*")
            {
                return;
            }

            DateTime elementDate = DateTime.MinValue;

            if (list.HighlightedElement.Path != "*")
            {
                elementDate = DateTime.ParseExact(list.HighlightedElement.Path, dateFormat, null);
            }

            Regex dateRegex = new Regex("(\\d{1,2})[/\\-\\.](\\d{1,2})(:?[/\\-\\.](\\d{2,4}))?");
            Regex timeRegex = new Regex("(\\d{1,2})[:](\\d{1,2})(:?[:](\\d{1,2}))?");

            Match m = dateRegex.Match(newDate);
            if (m.Success == true)
            {
                int day = Int32.Parse(m.Groups[1].Value);
                int month = Int32.Parse(m.Groups[2].Value);
                int year;

                // Years below 1000 are moved into the 2000s, so "5/3/24" gives 5 March 2024.
                // Without a year, the row's year is kept.
                if (m.Groups[4].Success)
                {
                    year = Int32.Parse(m.Groups[4].Value);
                    if (year < 1000)
                    {
                        year += 2000;
                    }
                }
                else
                {
                    year = elementDate.Year;
                }
                if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
                {
                    Engine.Message = "Invalid date: " + newDate;
                    return;
                }
                // Keeps the row's time of day when only a date is given.
                elementDate = new DateTime(year, month, day, elementDate.Hour, elementDate.Minute, elementDate.Second);
            }

            m = timeRegex.Match(newDate);
            if (m.Success == true)
            {
                int hour = Int32.Parse(m.Groups[1].Value);
                int minute = Int32.Parse(m.Groups[2].Value);
                int seconds;

                if (m.Groups[4].Success)
                {
                    seconds = Int32.Parse(m.Groups[4].Value);
                }
                else
                {
                    seconds = elementDate.Second;
                }
                if (hour > 23 || minute > 59 || seconds > 59)
                {
                    Engine.Message = "Invalid time: " + newDate;
                    return;
                }
                // Keeps the row's date when only a time is given. "14:30" keeps the row's seconds
                // unless a third field is present.
                elementDate = new DateTime(elementDate.Year, elementDate.Month, elementDate.Day, hour, minute, seconds);
            }

            // Matches an optional signed count plus whitespace, then a word: "-2 days" gives quant
            // -2 and period "days", while a bare word such as "now" leaves quant at 0. Only the
            // first match is used, so for "5/3/24" the word is "5", which matches no case and
            // changes nothing.
            Regex relativeRegex = new Regex("([-+]?\\d+\\s+)?(\\w+)");
            m = relativeRegex.Match(newDate);

            if (m.Success == true)
            {
                int quant = 0;
                string period;
                if (m.Groups[1].Success == false)
                {
                    period = m.Groups[2].Value;
                }
                else
                {
                    quant = Int32.Parse(m.Groups[1].Value.Trim());
                    period = m.Groups[2].Value;
                }

                period = period.ToLower();
                switch (period)
                {
                    case "n":
                    case "now":
                        elementDate = DateTime.Now;
                        break;

                    case "d":
                    case "days":
                    case "day":
                        elementDate = elementDate.AddDays(quant);
                        break;

                    case "month":
                    case "months":
                        elementDate = elementDate.AddMonths(quant);
                        break;

                    case "y":
                    case "year":
                    case "years":
                        // Years are added as 12 months each.
                        elementDate = elementDate.AddMonths(quant * 12);
                        break;

                    case "w":
                    case "week":
                    case "weeks":
                        elementDate = elementDate.AddDays(quant * 7);
                        break;

                    case "s":
                    case "sec":
                    case "second":
                    case "seconds":
                        elementDate = elementDate.AddSeconds(quant);
                        break;

                    // "m" means minutes; months need "month" or "months".
                    case "m":
                    case "min":
                    case "minute":
                    case "minutes":
                        elementDate = elementDate.AddMinutes(quant);
                        break;

                    case "h":
                    case "hour":
                    case "hours":
                        elementDate = elementDate.AddHours(quant);
                        break;
                }
            }

            // The highlighted index maps to a DateElements value because the date rows occupy
            // indices 0 to 2.
            UpdateDate((DateElements)list.HighlightedElmIndex, elementDate);
        }

        /// <summary>
        /// DateTime.MinValue is shown and stored as "*". Any other date is formatted with
        /// dateFormat and written into the name, the Path and originalDates.
        /// </summary>
        private void UpdateDate(DateElements d, DateTime date)
        {
            string name = GetDateName(d);
            string newDate = date == DateTime.MinValue ? "*" : date.ToString(dateFormat);

            ListElement elm = GetDateElement(d);

            elm.Name = string.Format("{0} @ {1}", name, newDate);
            elm.Path = newDate;
            originalDates[(int)d] = newDate;
        }

        private ListElement GetDateElement(DateElements d)
        {
            return list.GetElementAt((int)d);
        }

        private string GetDateName(DateElements d)
        {
            return d.ToString();
        }

        private void SetDirectoryProperties(string path, DateTime[] times, FileAttributes attrib)
        {
        }

        private void SetFileProperties(string path, DateTime[] times, FileAttributes attrib)
        {
        }

        /// <summary>
        /// Clears focus on every tab control before focusing the given one, so exactly one ends up
        /// focused.
        /// </summary>
        private void FocusControl(ProtoInputControl control)
        {
            foreach (ProtoInputControl c in tabControls)
            {
                c.Focused = false;
            }

            control.Focused = true;
        }
        #endregion
    }
}
