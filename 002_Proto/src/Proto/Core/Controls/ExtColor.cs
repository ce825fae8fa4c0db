using System;
using System.Collections.Generic;
using System.Drawing;

namespace Proto.Core.Controls
{
    /// <summary>
    /// A colour for a set of file extensions ("." stands for folders, ":" for drives).
    /// </summary>
    public class ExtColor
    {
        public string[] Extensions { get; private set; }
        public Color Color { get; private set; }
        public Brush Brush { get; private set; }

        public ExtColor(string[] extensions, Color color)
        {
            Extensions = extensions;
            Color = color;
            Brush = new SolidBrush(color);
        }

        public string GetColorAsString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", Color.R, Color.G, Color.B);
        }
    }

    public class ExtColorCollection : List<ExtColor>
    {
        /// <summary>
        /// The brush of the first colour listing the extension, null when none does.
        /// </summary>
        public Brush GetBrush(string extension)
        {
            ExtColor found = Find(c => Array.Exists(c.Extensions, e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)));
            return found == null ? null : found.Brush;
        }
    }
}
