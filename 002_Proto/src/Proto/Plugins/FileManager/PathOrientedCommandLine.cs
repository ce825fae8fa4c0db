using System;
using System.Drawing;
using System.Linq;
using Proto.Core;
using Proto.Core.Controls;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Command line that will shorten the text to fit width. Has distinctions between folders, 
    /// and what is being typed
    /// </summary>
    class PathOrientedCommandLine : CommandLine
    {
        private string shortenedString;
        private SolidBrush shadedBrush;

        ~PathOrientedCommandLine()
        {
            if (shadedBrush != null)
            {
                shadedBrush.Dispose();
            }
        }

        /// <summary>
        /// Gets the current Text value, but formatted to fit in FM's window width.
        /// </summary>
        protected override string visibleText
        {
            get
            {
                return String.Format(@"\:> {0}", shortenedString);
            }
        }

        /// <summary>
        /// Gets or sets the current text value. Modyfing it will update the visibleText value.
        /// </summary>
        protected override string text
        {
            get
            {
                return base.text;
            }
            set
            {
                base.text = value;
                shortenedString = value;

                // shorten the path, because it's too long
                if (shortenedString.Length > 100)
                {
                    // split the path on "\\" so that it will be easier to find the longest string
                    var splitter = '\\';
                    var parts = base.visibleText.Split(new char[] { splitter }, StringSplitOptions.RemoveEmptyEntries);

                    string insideOfResult = "...";
                    var filterPresent = !value.EndsWith(@"\");
                    var shortenedLength = shortenedString.Length;

                    // work on the array while we have not shortened the text enough
                    for (int i = 1; i < parts.Length && shortenedLength > 80; i++)
                    {
                        // but only if the longest string has bigger size then 3 (leave ... alone)
                        var index = FindLongestString(parts, filterPresent);
                        if (parts[index].Length > insideOfResult.Length)
                        {
                            shortenedLength = shortenedLength - parts[index].Length + insideOfResult.Length;

                            parts[index] = parts[index][0] + "..";
                        }
                    }

                    // join with the reverse operation
                    shortenedString = String.Join(splitter.ToString(), parts);

                    // if the value ended with a slash, the split removed it, so put it back
                    if (!filterPresent)
                    {
                        shortenedString += splitter;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the longest string given list of strings
        /// </summary>
        private int FindLongestString(string[] parts, bool filterPresent)
        {
            // take away the filter if it's there so that it won't be the longest always
            int take = filterPresent ? (parts.Length - 1) : (parts.Length);

            // determine what's the longest thing
            int indexOfLongest = 0;
            int currIndex = 0;

            foreach (string n in parts.Take(take))
            {
                if (n.Length > parts[indexOfLongest].Length)
                {
                    indexOfLongest = currIndex;
                }
                currIndex++;
            }

            return indexOfLongest;
        }

        // used for the shading color of current directory
        private Color oldColor = Color.Red;

        /// <summary>
        /// Draws the command line.
        /// </summary>
        /// <param name="g">The Graphics object to draw on.</param>
        public override void DrawCommandLine(Graphics g)
        {
            // length of text before the visible text
            int length = text.Length - visibleText.Length;

            // correct the cursor position
            int correctCursorPos = cursorPos - length;

            // correct the blinker position
            int correctBlinkerPos = correctCursorPos;


            if (oldColor != GuiManager.Theme.Pens["commandLineFg"].Color || shadedBrush == null)
            {
                // do graphics hack, so that we have slightly shadowed foreground, to indicate that user is looking, 
                // not altering
                if (shadedBrush != null)
                {
                    shadedBrush.Dispose();
                }
                oldColor = GuiManager.Theme.Pens["commandLineFg"].Color;
                shadedBrush = new SolidBrush(Color.FromArgb(180, GuiManager.Theme.Pens["commandLineFg"].Color));
            }

            if (visibleText.EndsWith(@"\"))
            {
                // don't account for prepended >, because we aren't altering the path we're currently at
                // also note that we're using brush now instead of pen
                GuiManager.Layout.DrawLabel(g, visibleText, GuiManager.Theme.Fonts["monospaced"], shadedBrush, GuiManager.Theme.Brushes["commandLineBg"], 23, 210);
            }
            else
            {
                string shaded = "";
                string notShaded = "";

                // split the directory in the middle, so that every part is drawn with different Pen
                int splitPoint = visibleText.LastIndexOf(@"\");
                notShaded = visibleText.Substring(splitPoint + 1); // take from slash and one character forward
                shaded = visibleText.Remove(splitPoint + 1); // take one forward past slash and remove whole rest

                GuiManager.Layout.DrawLabel(g, shaded, GuiManager.Theme.Fonts["monospaced"], shadedBrush, GuiManager.Theme.Brushes["commandLineBg"], 23, 210);
                GuiManager.Layout.DrawLabel(g, notShaded.PadLeft(shaded.Length + notShaded.Length), GuiManager.Theme.Fonts["monospaced"], GuiManager.Theme.Brushes["commandLineFg"], GuiManager.Theme.Brushes["commandLineBg"], 23, 210);

            }
            if (GuiManager.PromptTickVisible)
            {
                // blink it
                string sign = "";

                // pad the tick so that it lands at the cursor position
                sign += "_".PadLeft(correctBlinkerPos + 1);
                GuiManager.Layout.DrawLabel(g, sign, GuiManager.Theme.Fonts["monospaced"], GuiManager.Theme.Brushes["commandLineFg"], GuiManager.Theme.Brushes["commandLineBg"], 23, 210);
            }
        }
    }
}
