/*
 * Loads a theme from XML into named fonts, brushes, pens and images for the GUI and frees them on
 * Dispose. The private constructor sets the required names and empty dictionaries; the public ones
 * load a file or document, then LoadTheme validates the required entries before building images,
 * fonts and colors, in that order. An entry may carry a ref attribute naming a sibling in the same
 * section instead of its own values, and then shares that sibling's object. The static LoadTheme
 * swaps in a new GuiManager.Theme and falls back to the embedded default only when no theme was
 * loaded before.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using Proto.Core;
using Proto.Core.Utilities;
using System.Linq;

namespace Proto.Themes
{
    public class Theme : IDisposable
    {	
        /// <summary>
        /// Used only to name the section in validation error messages.
        /// </summary>
        private enum ThemeKey
        {
            Font,
            Color,
            Image
        }

        public string Name { get; private set; }
        /// <summary>
        /// Padding in pixels that GetRectangleFor adds above and below the tab font height.
        /// </summary>
        public int TabMargin { get { return 5; } }
        
		/// <summary>
		/// Required entry names checked by ValidateTheme; a section may hold extra entries, which
		/// are loaded but not checked.
		/// </summary>
		protected string[] fonts;
        protected string[] colors;
        protected string[] images;
        
        public Dictionary<string, Font> Fonts { get; private set; }
        public Dictionary<string, Brush> Brushes { get; private set; }
        public Dictionary<string, Pen> Pens { get; private set; }
        public Dictionary<string, Image> Images { get; private set; }

        /// <summary>
        /// Expose the same names as fields so callers can look up entries without string literals.
        /// </summary>
        public readonly FontNamesList      FontNames;
        public readonly ColorNamesList     ColorNames;

        public sealed class FontNamesList
        {
            public readonly string hint			    = "hint";
			public readonly string tab			    = "tab";
            public readonly string file             = "file";
            public readonly string dir             = "dir";
			public readonly string thread		    = "thread";
			public readonly string promptMessage    = "promptMessage";
			public readonly string promptValue	    = "promptValue";
			public readonly string monospaced	    = "monospaced";
			public readonly string drive		    = "drive";
			public readonly string arrows		    = "arrows";
			public readonly string info			    = "info";
        }

        public sealed class ColorNamesList
        {
            public readonly string HintMessageFg	      = "hintMessageFg";
			public readonly string hintMessageBg	      = "hintMessageBg";
			public readonly string jobStoppedFg	 	      = "jobStoppedFg";
			public readonly string jobStoppedBg	 	      = "jobStoppedBg";
			public readonly string jobRunningFg	 	      = "jobRunningFg";
			public readonly string jobRunningBg	 	      = "jobRunningBg";
			public readonly string background		      = "background";
			public readonly string highlighted		      = "highlighted";
			public readonly string foreground		      = "foreground";
			public readonly string selected		          = "selected";
			public readonly string commandLineBg	      = "commandLineBg";
			public readonly string commandLineFg	      = "commandLineFg";
			public readonly string infoMessageBg	      = "infoMessageBg";
			public readonly string infoMessageFg	      = "infoMessageFg";
			public readonly string selectedTabFg	      = "selectedTabFg";
			public readonly string selectedTabBg	      = "selectedTabBg";
			public readonly string tabFg		          = "tabFg";
			public readonly string tabBg		          = "tabBg";
			public readonly string windowBackground       = "windowBackground";
			public readonly string tabBgUpper		      = "tabBgUpper";
			public readonly string tabBgLower		      = "tabBgLower";
			public readonly string tabBgUpperHighlighted  = "tabBgUpperHighlighted";
			public readonly string tabBgLowerHighlighted  = "tabBgLowerHighlighted";
			public readonly string jobRunningBorder		  = "jobRunningBorder";
			public readonly string jobStoppedBorder		  = "jobStoppedBorder";
			public readonly string windowBorder			  = "windowBorder";
			public readonly string tabBorder		      = "tabBorder";
        }

        private Theme()
        {
            string fontNames = "hint/tab/file/dir/thread/promptMessage/promptValue/monospaced/drive/arrows/info";
            fonts = fontNames.Split('/');
            
            string colorNames = "hintMessageFg/hintMessageBg/jobStoppedFg/jobStoppedBg/jobRunningFg/jobRunningBg/background/highlighted/foreground" +
                "/selected/commandLineBg/commandLineFg/infoMessageBg/infoMessageFg" +
                "/selectedTabFg/selectedTabBg/tabFg/tabBg/windowBackground/tabBgUpper/tabBgLower/tabBgUpperHighlighted/tabBgLowerHighlighted" +
                "/jobRunningBorder/jobStoppedBorder/windowBorder/tabBorder";
            colors = colorNames.Split('/');

            
            // No image name is required, so image validation checks nothing.
            images = new string[] {};
            
            FontNames  = new FontNamesList();
            ColorNames = new ColorNamesList();

            Fonts  = new Dictionary<string, Font>();
			Brushes = new Dictionary<string, Brush>();
			Pens = new Dictionary<string, Pen>();
            Images = new Dictionary<string, Image>();
        }
        
        public Theme(string xmlFilePath) : this()
        {
            // The name is the folder holding the XML, which GetImage uses to build image paths.
            Name = PathOperator.GetParentDirName(xmlFilePath);
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFilePath);
            
            LoadTheme(doc);
        }

        public Theme(XmlDocument doc) : this()
        {
            // A document held in memory has no folder, so the name comes from the root's name
            // attribute; a missing attribute raises NullReferenceException here.
            Name = doc.DocumentElement.Attributes["name"].Value;
            LoadTheme(doc);
        }

        // --- Various ---

        private void LoadTheme(XmlDocument doc)
        {
            // Runs before anything is built, so a theme missing a required entry throws before any
            // GDI object is created.
            ValidateTheme(doc);

            foreach (XmlNode n in WithoutComments(doc.DocumentElement["images"].ChildNodes))
            {
                GetImage(n);
            }

            // Fonts come before colors because gradient brushes size their rectangle from
            // Fonts["tab"].
            foreach (XmlNode n in WithoutComments(doc.DocumentElement["fonts"].ChildNodes))
            { 
                GetFont(n);
            }

            foreach (XmlNode n in WithoutComments(doc.DocumentElement["colors"].ChildNodes))
            {
                // Each color entry yields both a brush and a pen under the same name.
                GetBrush(n);
                GetPen(n);
            }
        }

		private IEnumerable<XmlNode> WithoutComments(XmlNodeList childNodes)
		{
			// OrderBy on a bool puts false first and is stable, so plain entries keep their
			// document order ahead of ref entries; a ref pointing at another ref still needs that
			// target to come earlier in the file.
			var good = from n in childNodes.OfType<XmlNode>()
					   where n.NodeType != XmlNodeType.Comment
					   orderby n.Attributes["ref"] != null // a reference after what it names, wherever that stands
					   select n;
			return good;
		}
        
        private void ValidateTheme(XmlDocument doc)
        {
            string[] sectionRoles = new string[] { "images", "fonts", "colors" };
            foreach (string sectionRole in sectionRoles)
            {
                // XmlElement's string indexer returns the first child element with that name, or
                // null.
                if (doc.DocumentElement[sectionRole] == null)
                {
                    throw new Exception(string.Format("Node missing: {0}", sectionRole));
                }
            }
            
            foreach (string fontName in fonts)
            {
                // Each required font must exist and, unless it has a ref, carry fontName and size.
                ValidateNode(doc.DocumentElement["fonts"][fontName], fontName, ThemeKey.Font, "fontName/size".Split('/'));
            }
            
            foreach (string imageName in images)
            {
                ValidateNode(doc.DocumentElement["images"][imageName], imageName, ThemeKey.Image, "src".Split('/'));
            }
            
            foreach (string color in colors)
            {
                ValidateNode(doc.DocumentElement["colors"][color], color, ThemeKey.Color, "color".Split('/'));
            }
        }
        
        private void ValidateNode(XmlNode n, string nodeName, ThemeKey type, string[] attributes)
        {
            if (n == null)
            {
                throw new Exception(string.Format("{0} node missing: {1}", type, nodeName));
            }
            
            if (n.Attributes["ref"] != null)
            {
                string refName = n.Attributes["ref"].Value;
                
                // The target is looked up under the same parent, so a ref can only name an entry
                // in its own section.
                if (n.ParentNode[refName] == null)
                {
                    throw new Exception(string.Format("Reference {0} '{1}' doesn't exist", type, refName));
                }
                
                // A ref entry needs none of the value attributes.
                return;
            }
            
            //check attributes
            foreach (string attribute in attributes)
            {
                if (n.Attributes[attribute] == null)
                {
                    throw new Exception(string.Format("{0} '{1}' attribute is missing: '{2}'", type, nodeName, attribute));
                }
            }
        }
        
        private void GetImage(XmlNode n)
        {
            if (n.Attributes["ref"] != null)
            {
                string refName = n.Attributes["ref"].Value;
                // If the target has not been loaded, nothing is stored under this name.
                if (Images.ContainsKey(refName))
                {
                    Images[n.Name] = Images[refName];
                    return;
                }
            }
            else
            {
                // Built as {AppDir}Themes\{Name}\{src} and passed through NormalizePath, so src is
                // relative to the theme's folder.
                Images[n.Name] = ProtoImage.LoadFromFile(PathOperator.NormalizePath(string.Format(@"{0}Themes\{1}\{2}", Proto.Core.Engine.AppDir, Name, n.Attributes["src"].Value)));
            }
        }

        private void GetPen(XmlNode n)
        {
            if (n.Attributes["ref"] != null)
            {
                string refName = n.Attributes["ref"].Value;
                if (Pens.ContainsKey(refName))
                {
                    Pens[n.Name] = Pens[refName];
                    return;
                }
            }
            else
            {
                // A plain entry becomes a 1-pixel pen; a gradient entry gets its pen from the
                // first color only.
                Pens[n.Name] = new Pen(GetColor(n.Attributes["color"].Value));
            }
        }

		private void GetBrush(XmlNode n)
        {
            if (n.Attributes["ref"] != null)
            {
                string refName = n.Attributes["ref"].Value;
                if (Brushes.ContainsKey(refName))
                {
                    Brushes[n.Name] = Brushes[refName];
                    return;
                }
            }
			else if (n.Attributes["color2"] != null)
			{				
				LinearGradientMode mode = LinearGradientMode.Vertical;
				// Vertical unless gradient is 'horizontal', in any letter case.
				if (n.Attributes["gradient"] != null && n.Attributes["gradient"].Value.ToLower() == "horizontal")
				{
					mode = LinearGradientMode.Horizontal;
				}
				
				// The rectangle depends on which element uses the brush, and the gradient repeats
				// outside it.
				Rectangle rect = GetRectangleFor(n.Name);
				Brushes[n.Name] = new LinearGradientBrush (rect, GetColor(n.Attributes["color"].Value), GetColor(n.Attributes["color2"].Value), mode);
			}
            else
            {
                Brushes[n.Name] = new SolidBrush(GetColor(n.Attributes["color"].Value));
			}
        }

		private Rectangle GetRectangleFor(string key)
		{
			int x = 0, y = 0;
			// Width 300 and height the tab font height plus 5 above and below; e.g. a 16 px font
			// gives 26, so the highlighted halves are 13 and 15 tall, the lower one starting 2 px
			// higher.
			Size s = new Size(300, Fonts["tab"].Height + TabMargin * 2);
			
			Dictionary<string, Rectangle> dict = new Dictionary<string, Rectangle>();
			// Read on every call, so any gradient entry needs GuiManager.MainWindow to exist, and
			// its size is fixed at load time.
			dict["windowBackground"] 			= GuiManager.MainWindow.ClientRectangle;
			dict["tabBgUpper"] 					= new Rectangle(x, y   , s.Width, s.Height);
			dict["tabBgLower"] 					= new Rectangle(x, y   , s.Width, s.Height);
			dict["tabBgUpperHighlighted"] 		= new Rectangle(x, y   , s.Width, s.Height / 2);
			dict["tabBgLowerHighlighted"]       = new Rectangle(x, y-2 , s.Width, s.Height / 2 + 2);

			if (dict.ContainsKey(key))
			{
				return dict[key];
			}
			
			// Names with no layout entry get a 100 by 100 rectangle.
			return new Rectangle(0, 0, 100, 100);
		}
        
        private void GetFont(XmlNode n)
        {
            if (n.Attributes["ref"] != null)
            {
                // Unlike images, pens and brushes, a font ref whose target is not loaded throws
                // KeyNotFoundException.
                Fonts[n.Name] = Fonts[n.Attributes["ref"].Value];
                return;
            }
            
            FontStyle s = FontStyle.Regular;
            // Convert.ToBoolean accepts 'true' or 'false' in any case and throws on other text.
            if (n.Attributes["bold"] != null && Convert.ToBoolean(n.Attributes["bold"].Value))
            {
                s |= FontStyle.Bold;
            }
            if (n.Attributes["italic"] != null && Convert.ToBoolean(n.Attributes["italic"].Value))
            {
                s |= FontStyle.Italic;
            }
            
            // Size must parse as a whole number and is taken in points, Font's default unit.
            Fonts[n.Name] = new Font(n.Attributes["fontName"].Value, Convert.ToInt32(n.Attributes["size"].Value), s);
        }
        
        private Color GetColor(string key)
        {            
            // '#RRGGBB' gets full alpha, e.g. '#1E90FF' becomes FF1E90FF parsed in base 16;
            // anything else is looked up as a known color name.
            if (key.StartsWith("#"))
            {
                key = "FF" + key.Trim('#');
                return Color.FromArgb(Convert.ToInt32(key, 16));
            }
            
			return Color.FromName(key);
        }
        
        public static void LoadTheme(string themeName)
        {
            try
            {
                // The new theme is fully built before it is assigned, so a failure leaves the
                // previous GuiManager.Theme in place.
                GuiManager.Theme = new Theme(PathOperator.NormalizePath(string.Format(@"{0}Themes\{1}\theme.xml", Engine.AppDir, themeName)));
            }
            catch (Exception e)
            {
                Engine.Message = string.Format("Error loading theme '{0}'. {1}", themeName, e.Message);
                // The embedded default is used only when no theme exists yet; later failures keep
                // the current theme and just show the message.
                if (GuiManager.Theme == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Properties.Resources.DefaultZuneTheme);
                    GuiManager.Theme = new Theme(doc);
                }
            }
        }
        
        public void Dispose()
        {
            // Callers must not use the theme's fonts, brushes, pens or images after this.
            foreach (Brush b in Brushes.Values)
            {
                b.Dispose();
            }
            
            foreach (Pen p in Pens.Values)
            {
                p.Dispose();
            }
            
            foreach (Font f in Fonts.Values)
            {
                f.Dispose();
            }

            foreach (Image i in Images.Values)
            {
                i.Dispose();
            }
        }
    }
}
