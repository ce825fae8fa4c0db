/*
 * Interactive bulk renamer for a list of files and directories. A matching pattern and a
 * replacement template are typed into two inputs, each edit rebuilds a preview of the new names,
 * and Enter renames every element whose target path differs. Names pass through ApplyModificators,
 * which applies either the typed pair or every pair of a loaded saved group, then expands
 * numbering, random and case tags. Saved groups sit in a static list shared by all instances, and
 * a separate groups prompt hands a chosen group or pattern pair back through LoadGroup.
 */
using System;
using Proto.Core;
using System.IO;
using Proto.Core.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Text;
using Proto.Core.Utilities;
using System.Windows.Forms;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Prompt for renaming elements in the current directory using provided regexes.
    /// Using regex the mask of what to rename, and what to replace with can be written.
    /// This will show a live effect of what result the particular regex combination will have.
    /// </summary>
    class RegexRenamePrompt : Prompt
    {
        private ProtoInputControl replacementInput;
        /// <summary>
        /// Holds copies of the caller's elements, so RenameAll rewrites Name and Path on these
        /// copies rather than on the caller's objects.
        /// </summary>
        private ListElement[] elements;

        /// <summary>
        /// Preview names, index-aligned with elements; RenameAll uses these exact strings, so
        /// random tags keep the values last shown.
        /// </summary>
        private string[] newNames;

        /// <summary>
        /// Number of lines to skip printing (cursor fell out of printable region)
        /// </summary>
        private int indent;
        public override string Description
        {
            get
            {
                return "Type in matching and replacing regex (use tab to switch between them), example:" + Environment.NewLine + Environment.NewLine
                    + @"matching regex: ^\d+\s?(.+)" + Environment.NewLine
                    + "the above stands for: beggining of the string, one or more digits, then space/tab (optional) and the rest bind as group 1" + Environment.NewLine + Environment.NewLine
                    + @"replacing regex: blah \l$1 \D" + Environment.NewLine
                    + "the above stands for: the word 'blah', space, begin lower case, insert the text grouped, space and a number beggining from 0" + Environment.NewLine + Environment.NewLine
                    + "When done press Enter key to execute the renaming procedure. Use arrows to scroll the list of files." + Environment.NewLine + Environment.NewLine
                    + @"Tags you can use in replace: \l (lower case), \u (upper case), \d (number counting from 0), \D (number counting from 1)" + Environment.NewLine
                    + "When you want to save regex use ctrl+s to save it to group. Groups are containers for regex rules. You can load group" + Environment.NewLine
                    + "by pressing ctrl+l which will bring the load regex group prompt, or type in the name in braces like so: {regexGroupName}" + Environment.NewLine
                    + "this will process all the elements with all the regexes in selected group.";
            }
        }

        /// <summary>
        /// Loads a group that is active on by-name search.
        /// </summary>
        private KeyValuePair<string, List<KeyValuePair<string, string>>> activeGroup;
        /// <summary>
        /// If the group is loaded, this will be true
        /// </summary>
        private bool groupLoaded;

        /// <summary>
        /// Static, so the extension toggle carries over to later prompts in the same process.
        /// </summary>
        private static bool changeFileExt = false;
        private Random rand;
        // Every saved group has a name and a list of regex pairs to change file names
        internal static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> groups = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
        public RegexRenamePrompt(
            Tab t, 
            string message, 
            string defaultValue, 
            Action<IPrompt> onOk, 
            ListElement[] elements)
            : base(t, message, defaultValue, onOk)
        {
            // Seeded from the millisecond part of the clock, which gives one of 1000 seeds; it
            // feeds the \r and \R tags.
            rand = new Random(DateTime.Now.Millisecond);
            this.elements = new ListElement[elements.Length];
            newNames = new string[elements.Length];
            int n = 0;
            foreach (ListElement le in elements)
            {
                this.elements[n++] = new ListElement(le.Name, le.Path, le.Type);
            }

            // The base constructor already built an input; both inputs are replaced here with
            // fixed-position monospaced ones, the pattern on the left and the replacement on the
            // right.
            replacementInput = new ProtoInputControl(new Point(450, 60), "monospaced", "highlighted");
            input = new ProtoInputControl(new Point(30, 60), "monospaced", "highlighted");
            indent = 0;
            // List order sets Tab cycling: replacementInput is at index 0 and input at index 1, so
            // FocusControl(input) leaves focusedControlIndex at 1 and one Tab press wraps to the
            // replacement field.
            tabControls.Add(replacementInput);
            tabControls.Add(input);
            FocusControl(input);
            groupLoaded = false;
            // SetHint overwrites the owner's message; Close restores the text captured by the base
            // constructor, so the hint lasts only while the prompt is open.
            SetHint();
            RebuildNames();
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

        public override void DrawView(Graphics g)
        {
            base.DrawView(g);
            GuiManager.Layout.DrawLabel(
                g, 
                "Provide matching regex", 
                GuiManager.Theme.Fonts["file"], 
                GuiManager.Theme.Brushes["foreground"],
                GuiManager.Theme.Brushes["background"], 
                24,
                35);
            GuiManager.Layout.DrawLabel(
                g,
                "Provide replacement regex",
                GuiManager.Theme.Fonts["file"],
                GuiManager.Theme.Brushes["foreground"],
                GuiManager.Theme.Brushes["background"],
                444,
                35);
            if (replacementInput.Focused)
                DrawBorder(g, replacementInput);
            else if (input.Focused)
                DrawBorder(g, input);
            

            // Seven preview rows fit under the inputs; each row is the font height plus 5 pixels,
            // starting at y = 90.
            var lineCount = 7;
            // indented becomes the row number: it starts at -indent-1 and rises by one per
            // element. With indent 2, elements 0 and 1 get negative values and are skipped, and
            // element 2 lands on row 0, while curId keeps the element index for newNames.
            int indented = -indent - 1;
            int curId = 0;
            int drawn = 0;
            foreach (var element in elements)
            {
                indented++;
                if (indented < 0) // skipping stuff above the indent
                {
                    curId++;
                    continue;
                }

                // lines has to be painted after file elements
                GuiManager.Layout.DrawLabel(
                    g,
                    element.Name,
                    element.Type == ListElementType.Directory ? GuiManager.Theme.Fonts["file"] : GuiManager.Theme.Fonts["file"],
                    GuiManager.Theme.Brushes["foreground"],
                    GuiManager.Theme.Brushes["background"],
                    30,
                    90 + indented * (GuiManager.Theme.Fonts["file"].Height + 5));
                GuiManager.Layout.DrawLabel(
                    g,
                    newNames[curId],
                    GuiManager.Theme.Fonts["file"],
                    GuiManager.Theme.Brushes["foreground"],
                    GuiManager.Theme.Brushes["background"],
                    450,
                    90 + indented * (GuiManager.Theme.Fonts["file"].Height + 5));
                curId++;
                drawn++;
                if (drawn == lineCount)
                    break;
            }

            var penColor = GuiManager.Theme.Pens["highlighted"].Color;
            // An up arrow shows when rows are scrolled off the top; a down arrow shows when the
            // loop stopped at seven rows before reaching the last element.
            if(indent > 0)
                GuiManager.Layout.DrawArrow(g, 20, 90, penColor, Direction.Up);
            if(curId < elements.Length) 
                GuiManager.Layout.DrawArrow(g, 20, 90 + (lineCount - 1) * (GuiManager.Theme.Fonts["file"].Height + 5) + 5, 
                    penColor, Direction.Down);
        }

        /// <summary>
        /// Goes through replacing rules in the current regex set and applies them
        /// to the given newName.
        /// </summary>
        /// <param name="newName">original name</param>
        /// <returns>new name, after regex transformation</returns>
        private string ApplyModificators(int index, string newName, string path)
        {
            var extension = "";
            // Unless extension changes are on, an existing file's extension is split off and
            // reattached after all tags, so "01 Song.mp3" is matched as "01 Song" and keeps
            // ".mp3"; File.Exists is false for directories, so their whole names are matched.
            if (!changeFileExt && File.Exists(path))
            {
                extension = Path.GetExtension(newName);
                newName = Path.GetFileNameWithoutExtension(newName);
            }

            // Single-pair mode applies unless a group is loaded and the input still reads "{name}"
            // for it; editing the input away from that text falls back to the typed pattern even
            // though groupLoaded stays true.
            if (!groupLoaded || input.Text != "{" + activeGroup.Key + "}")
            {
                Regex r = null;
                try
                {
                    r = new Regex(input.Text);
                    newName = r.Replace(newName, replacementInput.Text);
                }
                catch
                {
                    // An invalid pattern leaves a null preview entry; RenameAll parses the same
                    // pattern first, so in that case nothing is renamed.
                    return null;
                }
            }
            else foreach (var replace in activeGroup.Value)
            {
                // For each name within this group, it will perform all the 'match' regexes on this name
                Regex r = null;
                // In group mode the pairs run in list order, each on the previous result, and a
                // pair whose pattern does not parse is skipped without affecting the rest.
                try
                {
                    r = new Regex(replace.Key);
                    newName = r.Replace(newName, replace.Value);
                }
                catch
                {
                }
            }

            // Perform the modificators
            // Do number processing
            var match = numberRegex.Match(newName);
            // Only the first \d or \D tag is parsed, but every identical occurrence of its text
            // gets the same number. The value is index plus the first braces (offset, default 0)
            // plus 1 for \D, zero-padded to the second braces (default 2): element 3 with
            // \D{10}{4} gives 3+10+1 = 14, written 0014.
            if (match.Success)
            {
                int plusId = 0;
                if (!string.IsNullOrEmpty(match.Groups[2].Value))
                    plusId = int.Parse(match.Groups[2].Value);
                int padding = 2;
                if (!string.IsNullOrEmpty(match.Groups[4].Value))
                    padding = int.Parse(match.Groups[4].Value);

                newName = newName.Replace(match.Value, (index + plusId + (match.Value[1] == 'D' ? 1 : 0)).ToString(
                    "".PadLeft(padding, '0')));
            }
            // Do random 2-number processing
            newName = newName.Replace("\\r", Math.Abs(rand.Next()).ToString("00"));
            // Do random non-space chain processing
            if (newName.Contains("\\R"))
            {
                // \R becomes up to 20 lower-case characters: two random integers are
                // Base64-encoded, truncated and stripped of characters invalid in file names, such
                // as the '/' Base64 can emit; every \R gets the same string.
                var rnd = Convert.ToBase64String(
                    Encoding.ASCII.GetBytes(rand.Next().ToString() + rand.Next().ToString())).ToLower();
                if (rnd.Length > 20)
                    rnd = rnd.Substring(0, 20).ToLowerInvariant();

                foreach (var chr in Path.GetInvalidFileNameChars())
                    rnd = rnd.Replace(chr.ToString(), "");
                newName = newName.Replace("\\R", rnd);
            }
            // Do case-change transformations (upper and lower)
            var regexCase = new Regex(@"\\([uclt])([^\\]*)");
            newName = regexCase.Replace(newName, new MatchEvaluator(this.CaseChange));

            return newName.Trim() + extension;
        }

        /// <summary>
        /// Draws a border around the prompt input field presented in the argument
        /// </summary>
        /// <param name="g">graphics renderer</param>
        /// <param name="input">input prompt control</param>
        private void DrawBorder(Graphics g, ProtoInputControl input)
        {
            // The border is a fixed 400 by 20 rectangle starting 6 pixels up and left of the
            // input, with a semi-transparent hint right-aligned under its bottom edge.
            var padding = 6;
            var baseRect = new Rectangle(
                input.Location.X - padding, input.Location.Y - padding, 400, 20);
            g.DrawRectangle(GuiManager.Theme.Pens["highlighted"], baseRect);

            var color = GuiManager.Theme.Pens["highlighted"].Color;
            using (Brush b = new SolidBrush(Color.FromArgb(130, color)))
            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Far;
                g.DrawString("press TAB to switch", GuiManager.Theme.Fonts["tab"],
                    b,
                    baseRect.X + baseRect.Width, baseRect.Bottom + 1,
                    sf);
            }
        }

        /// <summary>
        /// Numbers in the name are supposed to be incremental.
        /// </summary>
        private Regex numberRegex = new Regex(@"\\[dD]({(\d+)})?({(\d+)})?");
        /// <summary>
        /// Does the \l \u and \c text manipulations
        /// http://stackoverflow.com/questions/2415685/changing-the-case-of-a-string-in-a-regex
        /// </summary>
        /// <param name="m">regex matching result</param>
        /// <returns>appropriately processed regex match to a piece of string</returns>
        private string CaseChange(Match m)
        {
            // Group 1 holds the tag letter and group 2 the text up to the next backslash; \c and
            // \t both give title case.
            if (m.Groups[1].Value == "u")
                return m.Groups[2].Value.ToUpper();
            else if (m.Groups[1].Value == "l")
                return m.Groups[2].Value.ToLower();
            else if (m.Groups[1].Value == "c" || m.Groups[1].Value == "t")
                return this.CamelCase(m.Groups[2].Value);
            return m.ToString();
        }
        /// <summary>
        /// Converts string to title casing.
        /// http://stackoverflow.com/questions/2415685/changing-the-case-of-a-string-in-a-regex
        /// </summary>
        /// <param name="s">input string</param>
        /// <returns>input string translated to title case.</returns>
        private string CamelCase(string s)
        {
            // Each word is matched together with the single whitespace before it, if any; a word
            // at the start has an empty group 1, otherwise the first character is that whitespace
            // and the next one is capitalised, so "hELLO wORLD" becomes "Hello World".
            Regex r = new Regex(@"(^|\s)[^\s]+");
            return r.Replace(s, delegate(Match m)
            {
                var x = m.ToString();
                if(m.Groups[1].Value.Length == 0)
                    return char.ToUpper(x[0]) + x.Substring(1).ToLower();
                else
                    return x[0].ToString() + char.ToUpper(x[1]) + x.Substring(2).ToLower();
            });
        }
        /// <summary>
        /// Loads a group from the saved regexes
        /// </summary>
        /// <param name="group">a pair of group name and the list of regexes 
        /// in the form of pairs find -> replace</param>
        private void LoadGroup(IPrompt p)
        {
            // Callback from the groups prompt: its Value is first taken as a saved group name, and
            // failing that as a pattern and replacement separated by a line break; any other shape
            // changes nothing but still rebuilds the preview.
            var groupName = (p as Prompt).Value;
            foreach (var gr in groups)
                if (gr.Key == groupName)
                {
                    LoadGroup(gr);
                    return;
                }
            var reg = groupName.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            if (reg.Length == 2)
            {
                input.Text = reg[0];
                replacementInput.Text = reg[1];
                Engine.Message = string.Format("Regex '{0} -> {1}' loaded", reg[0], reg[1]);
            }
            RebuildNames();
        }
        private void LoadGroup(KeyValuePair<string, List<KeyValuePair<string, string>>> group)
        {
            // ApplyModificators compares against this "{name}" text to decide whether to stay in
            // group mode.
            input.Text = "{" + group.Key + "}";
            activeGroup = group;
            groupLoaded = true;
            RebuildNames();
            Engine.Message = string.Format("Group '{0}' loaded", group.Key);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            // Both shortcuts open the groups prompt over this one with LoadGroup as its callback;
            // saving passes the current pattern pair, loading passes empty strings.
            if (key.ToString() == "ctrl S") // save regex group
            {
                new RegexRenameGroupsPrompt(this, "", "",
                    LoadGroup, false,
                    input.Text, replacementInput.Text);
                return true;
            }
            else if (key.ToString() == "ctrl L")
            {
                new RegexRenameGroupsPrompt(this, "", "",
                    LoadGroup, true,
                    "", "");
                return true;
            }

            // Up and Down are caught before the base chain, so they only scroll the preview,
            // keeping indent between 0 and the last element's index.
            if (key.ToString() == Keys.Down.ToString())
            {
                if (indent < elements.Length - 1)
                    indent++;
                return true;
            }
            else if (key.ToString() == Keys.Up.ToString())
            {
                if (indent > 0)
                    indent--;
                return true;
            }
            else if (key.ToString() == "Return")
            {
                // Enter is caught here as well, so it renames without closing the prompt; Escape
                // still reaches the base chain and closes it.
                RenameAll();
                return true;
            }
            else if (key.ToString() == "ctrl E")
            {
                ToggleFileExtChange();
                return true;
            }

            if (base.ProcessKey(key))
            {
                RebuildNames();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the new names array
        /// </summary>
        private void RebuildNames()
        {
            int n = 0;
            foreach (var el in elements)
            {
                // Passing n as the index makes \d and \D count by position in the list, not by the
                // order of renames.
                newNames[n] = ApplyModificators(n, el.Name, el.Path);
                n++;
            }
        }

        private void SetHint()
        {
            if (changeFileExt)
                owner.Message = "Extension change ON";
            else
                owner.Message = "Extension change OFF";
            owner.Message += " (ctrl+e to toggle)";
        }

        private void ToggleFileExtChange()
        {
            // The static flag flips for all prompts, and the preview is rebuilt because extension
            // handling changes every file's name.
            changeFileExt = !changeFileExt;
            RebuildNames();
            SetHint();
        }

        private void RenameAll()
        {
            var renamed = 0;
            try
            {
                // check if regex is valid
                try
                {
                    // Parsing input.Text again guards the batch: an invalid pattern throws into
                    // the outer catch and no element is renamed.
                    var r = new Regex(input.Text);
                    for (var i = 0; i < elements.Length; i++)
                    {
                        var el = elements[i];
                        try
                        {
                            var newName = newNames[i];
                            var path = Path.Combine(PathOperator.GetParentDirPath(el.Path),
                                newName);
                            // Directory paths are compared with a trailing separator, so a
                            // directory's target gets one appended before it is checked against
                            // el.Path.
                            if (el.Type == ListElementType.Directory)
                                path += Path.DirectorySeparatorChar;
                            if (el.Path != path)
                            {
                                var oldPath = el.Path;
                                bool moveAll;
                                string message;
                                Proto.Core.Utilities.FileOperations.Instance.Rename(oldPath, path, true, out moveAll, out message);

                                // After a directory rename, every element whose path contains the
                                // old path is rewritten, so entries inside it still point at real
                                // paths for later iterations.
                                if (el.Type == ListElementType.Directory)
                                    foreach (var tmpEl in elements)
                                        tmpEl.Path = tmpEl.Path.Replace(oldPath, path);

                                // Updating Name and Path makes a second Enter skip elements
                                // already renamed, since their targets then equal their paths.
                                el.Name = newName;
                                el.Path = path;
                                renamed++;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    // skipping element, regex is incorrect
                }
            }
            finally
            {
                // Runs even when the batch stops early and reports renamed over total, such as
                // "3/5 items renamed"; an element that throws is skipped silently and not counted.
                Engine.Message = string.Format("{0}/{1} items renamed", renamed, elements.Length);
            }
        }
    }
}
