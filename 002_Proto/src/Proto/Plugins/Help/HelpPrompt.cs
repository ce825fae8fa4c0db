/*
 * Shows a searchable help prompt that lists key shortcuts in two columns, with a description pane
 * for the selected row. The mappings passed in for the current tab's module come first, followed
 * by the engine-wide ones. Typing into the command line filters the list, and Ctrl+C copies the
 * selected row's shortcut and description. Descriptions come from the Help module's message table,
 * keyed as module/function. On opening, the prompt also reports the version and the link time read
 * from the running assembly's PE header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Environment = System.Environment;

namespace Proto.Plugins.Help
{
    internal class HelpPrompt : Prompt
    {
        /// <summary>
        /// Per-row data stored as the Tag of the row's first column; DrawView and the clipboard
        /// copy use it to find the selected row's module and function.
        /// </summary>
        private class Item
        {
            public bool Visible;
            public string KeyCombination;
            public string Function;
            public string Module;
            public string DisplayName;

            public Item()
            {
                Visible = true;
            }

            public override string ToString()
            {
                return KeyCombination + DisplayName;
            }
        }

        private const int maxVisible = 7;
        private const int maxVisibleLines = 8;


        private Dictionary<string, string> keyMappingsToDisplay;

        private CommandLine cmdLine;

        VerticalList<ProtoControl> list;

        public HelpPrompt(Tab v, Dictionary<string, string> keyMappings)
            : base(v)
        {
            cmdLine = new CommandLine();

            list = new VerticalList<ProtoControl>(new Rectangle(30, 55,300,145), true, false);

            tabControls.Add(list);

            keyMappingsToDisplay = keyMappings;

            Engine.Message = string.Format("Proto version: {0} (build: {1})", Engine.Version,RetrieveLinkerTimestamp(Assembly.GetExecutingAssembly().Location).ToString("HH:mm dd/MM/yyyy"));

            BindItems(v, keyMappings);

            v.Message = "Searchable list of shortcuts for current plugin";

        }

        /// <summary>
        /// The header row carries no Item tag, so when it is selected GetDescription falls back to
        /// the module's own description.
        /// </summary>
        private void BindItems(Tab v, Dictionary<string, string> keyMappings)
        {
            var x = 150;

            var header = new TwoColumns();
            header.Column1 = new ProtoControl { Text = "--------[ Module description ]--------" };
            header.Column2 = new ProtoControl { Text = "" };

            header.SecondColumnPosX = x;

            list.Add(header);

            foreach (var keyValue in keyMappings)
            {
                // In the tab's own mappings each key maps to a function name, which serves as both
                // Function and DisplayName under the tab's module.
                var item = new Item
                {
                    KeyCombination = keyValue.Key,
                    Function = keyValue.Value,
                    Module = v.Module.Name,
                    DisplayName = keyValue.Value
                };

                var c = new TwoColumns();
                c.Column1 = new ProtoControl { Text = item.KeyCombination, Tag = item };
                c.Column2 = new ProtoControl { Text = item.DisplayName };

                // Puts every row's second column under the Function heading that DrawView draws at
                // x=150.
                c.SecondColumnPosX = x;

                list.Add(c);

            }

            foreach (var keyValue in Engine.KeyMappings)
            {
                // Engine-wide mappings hold a module and a function, so a value of
                // {"Files","Copy"} is displayed as "Files (Copy)".
                var display = string.Format("{0} ({1})", keyValue.Value[0], keyValue.Value[1]);

                var item = new Item
                {
                    DisplayName = display,
                    Module = keyValue.Value[0],
                    Function = keyValue.Value[1],
                    KeyCombination = keyValue.Key
                };

                var c = new TwoColumns();
                c.Column1 = new ProtoControl { Text = item.KeyCombination, Tag = item };
                c.Column2 = new ProtoControl { Text = item.DisplayName };

                c.SecondColumnPosX = x;

                list.Add(c);

            }


            

        }

        public HelpPrompt(Tab v, Dictionary<string, string> keyMappings, string description)
            : this(v, keyMappings)
        {

        }
        
        /// <summary>
        /// Reads the first 2 KB of the file and takes the PE link time. The 32-bit value at offset
        /// 60 locates the PE header, and the timestamp sits 8 bytes into it as seconds since 1970.
        /// Only the whole hours of the local UTC offset are added. A header lying beyond the first
        /// 2048 bytes makes BitConverter throw.
        /// </summary>
        public DateTime RetrieveLinkerTimestamp(string filePath)
        {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;

            var b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            var i = BitConverter.ToInt32(b, peHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(b, i + linkerTimestampOffset);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);

            return dt;
        }

        public override void DrawView(Graphics g)
        {
            base.DrawView(g);


            var top = 60;
            var offset = 20;
            var x2 = 340;

            // With a top of 60, headings are drawn at y=35 above the Shortcut, Function and
            // Description columns at x = 30, 150 and 340.
            var y = top - offset - 5;

            GuiManager.Layout.DrawLabel(g, "Shortcut", "drive", "foreground", "background", 30, y);
            GuiManager.Layout.DrawLabel(g, "Function", "drive", "foreground", "background", 150, y);
            GuiManager.Layout.DrawLabel(g, "Description", "drive", "foreground", "background", x2, y);


            if (list.SelectedItem != null)
            {
                var desc = GetDescription(list.SelectedItem.Tag as Item);

                // The description box starts at x=340 at the list's top and is 540 wide (900 - 340
                // - 20) and 165 tall (250 - 35 - 50).
                GuiManager.Layout.DrawLabel(g, desc, "file", "foreground", "background", TextAlign.Left,
                    new Rectangle(x2, list.Location.Y, 900 - x2 - 20, 250 - y - 50));
            }

            cmdLine.DrawCommandLine(g);
        }

        /// <summary>
        /// The lookup key is module/function, for example "Files/Copy"; a row without an Item gets
        /// the owner module's description.
        /// </summary>
        private string GetDescription(Item item)
        {
            if (item == null)
            {
                return owner.Module.ModuleDescription;
            }

            var m = ModuleManager.GetModule("Help") as HelpModule;

            var name = string.Format("{0}/{1}", item.Module, item.Function);

            if (m.messages.ContainsKey(name))
            {
                return m.messages[name];
            }
            return "No description found";
        }

        /// <summary>
        /// Keys go first to the base prompt and then to Ctrl+C. Any other key goes to the command
        /// line, which refilters the list when it reports a change, and to the list as well. The
        /// method always reports the key as handled.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
            {
                return true;
            }

            if (key.Ctrl && key.Character == 'c') 
            {
                return CopyDescriptionToClipboard();
            }

           
            if (cmdLine.ProcessKey(key))
            {
                ApplyFilter(cmdLine.Text);
            }

            if (list.ProcessKey(key))
            {
                
            }

            return true;
        }

        private void ApplyFilter(string filter)
        {
            list.ApplyFilter(filter);
        }

        private bool CopyDescriptionToClipboard()
        {
            if (list.SelectedItem != null)
            {
                var item = list.SelectedItem.Tag as Item;
                var desc = GetDescription(item);

                // Arguments are numbered from 1 because {0} is the newline, which gives three
                // lines with an empty Short name.
                var copyText = string.Format("Shortcut: {1}{0}Short name: {2}{0}Description: {3}", Environment.NewLine, item == null ? "" : item.KeyCombination, "", desc);

                Engine.OS.ClipboardSetText(copyText);

                Engine.Message = "Description copied to clipboard";
            }

            return true;
        }

        /// <summary>
        /// Subsequence match: each filter character must appear in name after the previous match.
        /// "cy" matches "copy" (c at 0, y at 3), but "yc" does not.
        /// </summary>
        private bool IsVisible(string name, string filter)
        {
            var i = 0;
            foreach (var c in filter)
            {
                if ((i = name.IndexOf(c, i)) == -1)
                    return false;
                ++i;
            }
            return true;
        }
    }
}
