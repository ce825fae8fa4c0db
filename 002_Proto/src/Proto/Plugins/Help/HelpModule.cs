/*
 * Shows occasional random hint tooltips and opens a shortcut help window. LoadSettings fills three
 * dictionaries: hint texts from the settings XML, shortcut descriptions keyed "module/mapping",
 * and per-hint show counts from a history file. ShowHint picks a random hint for a key and shows
 * it at most twice in total, counting across runs. UnloadModule writes the counts back in the
 * format LoadSettings reads. SaveSettings writes the loaded XML back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Proto.Core;
using System.Xml;
using System.IO;

namespace Proto.Plugins.Help
{
	class HelpModule : Module
	{
		private string pathToHistory;

		public HelpModule()
		{
			this.pathToHistory = Core.Utilities.PathOperator.GetParentDirPath(SettingsFile) + "help.history";
		}

		public override string Name
		{
			get { return "Help"; }
		}

		public override bool Disabled
		{
			get { return false; }
		}

		public override string ModuleDescription
		{
			get { return ""; }
		}

		public override bool AllowOnlyOneInstance
		{
			get { return true; }
		}

		public override bool HasSettings
		{
			get { return true; }
		}

		public override Type TabType { get { return null; } }

		public override string VersionNumber
		{
			get { return "0.1"; }
		}

		/// <summary>
		/// Each key maps to every non-blank hint text found under that element pair, in document
		/// order.
		/// </summary>
		internal Dictionary<string, string[]> helpTexts = new Dictionary<string, string[]>();
		internal Dictionary<string, string> messages = new Dictionary<string, string>();
		/// <summary>
		/// Keyed by hint key plus text index, so key "ab" with index 2 gives "ab2". The value is
		/// how many times that text has been shown.
		/// </summary>
		internal Dictionary<string, int> notifications = new Dictionary<string, int>();

		Random random = new Random((int)DateTime.Now.Ticks);

		private XmlNode loadedSettings;

		/// <summary>
		/// Writes back what was read, so a save keeps the hints and descriptions.
		/// </summary>
		protected override void SaveSettings(XmlWriter writer)
		{
			if (loadedSettings != null)
				loadedSettings.WriteContentTo(writer);
		}

		/// <summary>
		/// Each of the three sections has its own try with an empty catch. A malformed section is
		/// skipped silently, entries read before the failure stay, and the other sections still
		/// load.
		/// </summary>
		protected override void LoadSettings(XmlNode file)
		{
			loadedSettings = file;
			try
			{
				XmlNode currNode = file["hints"];
				// Hints are read only when the hints element has enabled="true", compared
				// case-insensitively. A missing attribute throws, which the empty catch swallows.
				if (currNode != null && currNode.Attributes["enabled"].Value.ToLower() == "true")
				{
					foreach (XmlNode modeNode in currNode.ChildNodes)
					{
						foreach (XmlNode status in modeNode.ChildNodes)
						{
							if (status.InnerText.Trim().Length != 0)
							{
								// The key is the mode element name followed by the child name.
								// Repeats append rather than replace: mode "list" with two "idle"
								// children gives helpTexts["listidle"] holding both texts.
								if (!helpTexts.ContainsKey(modeNode.Name + status.Name))
								{
									helpTexts[modeNode.Name + status.Name] = new string[] { status.InnerText };
								}
								else
								{
									List<string> currHelpTexts = new List<string>(helpTexts[modeNode.Name + status.Name]);
									currHelpTexts.Add(status.InnerText);
									helpTexts[modeNode.Name + status.Name] = currHelpTexts.ToArray();
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			try
			{
				if (file["keyShortcuts"] != null)
				{
					XmlNode keyShortcuts = file["keyShortcuts"];
					foreach (XmlNode module in keyShortcuts.ChildNodes)
					{
						foreach (XmlNode mapping in module.ChildNodes)
						{
							// A later mapping with the same module and name overwrites the earlier
							// one.
							messages[String.Format("{0}/{1}", module.Name, mapping.Name)] = mapping.InnerText;
						}
					}
				}
			}
			catch { }

			try
			{
				if (File.Exists(pathToHistory))
				{
					string[] lines = File.ReadAllLines(pathToHistory);
					foreach (string line in lines)
					{
						// Lines have the form "label;count". A non-numeric count becomes 0. A line
						// without ';' throws at tokens[1], which stops reading the remaining
						// lines.
						string[] tokens = line.Split(';');
						int count;

						Int32.TryParse(tokens[1], out count);
						notifications[tokens[0]] = count;
					}
				}
			}
			catch { }
		}

		public void ShowHint(Message m)
		{
			// Parameters must be a string[] with at least two entries. These lines sit outside the
			// try, so any other shape throws to the caller.
			string[] parameters = m.Parameters as string[];
			string status = parameters[0];
			string mode = parameters[1];

			try
			{
				// The key is parameters[0] followed by parameters[1]. It must equal a mode name
				// followed by a child name as built in LoadSettings.
				string key = status + mode;


				if (helpTexts.ContainsKey(key))
				{

					int idx = random.Next(0, helpTexts[key].Length);
					string notificationLabel = key + idx;

					if (!notifications.ContainsKey(notificationLabel))
						notifications[notificationLabel] = 0;

					// A text is shown only while its count is below 2, and then only on about half
					// the calls. Because counts persist, each text appears at most twice overall.
					if (notifications[notificationLabel] < 2 && random.Next(0, 2) == 0)
					{
						ShowNotification(helpTexts[key][idx]);

						notifications[notificationLabel]++;
					}
				}
			}
			catch
			{

			}
		}

		private void ShowNotification(string notificationText)
		{
			// Hiding first replaces any tooltip still showing.
			GuiManager.MainWindow.tooltip.Hide(GuiManager.MainWindow);
			GuiManager.MainWindow.tooltip.IsBalloon = false;
			GuiManager.MainWindow.tooltip.InitialDelay = 0;
			GuiManager.MainWindow.tooltip.AutoPopDelay = 5000;
			GuiManager.MainWindow.tooltip.ForeColor = ((SolidBrush)(GuiManager.Theme.Brushes["foreground"])).Color;
			GuiManager.MainWindow.tooltip.BackColor = ((SolidBrush)(GuiManager.Theme.Brushes["background"])).Color;
			GuiManager.MainWindow.tooltip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;

			const string possibleTitles = "Did you know that?/Try this one/Bet you didn't know that!/Psssst! Here's a hint/" +
				"What about this one?/Tip of the day/Tip of the week/Tip of the year/" +
				"Tip of the spear/Tip of the century/Check this out!/You can always...";
			string[] titles = possibleTitles.Split('/');
			int idx = random.Next(0, titles.Length);

			GuiManager.MainWindow.tooltip.ToolTipTitle = titles[idx];
			GuiManager.MainWindow.tooltip.UseAnimation = true;
			GuiManager.MainWindow.tooltip.UseFading = true;

			// Shown at the main window's bottom-left corner, (0, Height), for 5000 ms.
			GuiManager.MainWindow.tooltip.Show(notificationText, GuiManager.MainWindow, 0, GuiManager.MainWindow.Height, 5000);
		}

		protected override void RegisterDefaultKeysMapping()
		{
			Engine.RegisterGlobalKey("ctrl F1", Name, "WhichShortCut");
		}

		public void WhichShortCut(Message m)
		{
			// The previous HideOnLostFocus value is saved and turned off while the window is open.
			// The FormClosed handler restores it and refocuses the main window.
			var oldValue = ProtoModule.HideOnLostFocus;
			ProtoModule.HideOnLostFocus = false;
			var whatShortCut = new WhatShortCut();
			whatShortCut.Show(GuiManager.MainWindow);
			whatShortCut.FormClosed += (sender, e) =>
			{
				GuiManager.MainWindow.Focus();
				ProtoModule.HideOnLostFocus = oldValue;
			};
			// Centres the form under the main window. For example, window x 100 and width 800 with
			// form width 200 gives x = 100 + 400 - 100 = 400.
			int y = GuiManager.MainWindow.Location.Y + GuiManager.MainWindow.Height;
			int x = GuiManager.MainWindow.Location.X + GuiManager.MainWindow.Width / 2 - whatShortCut.Width / 2;
			whatShortCut.Location = new Point(x, y);

		}


		public void GetAvailableShortcuts(Message m)
		{
			// Replies in place: the caller reads the focused tab module's KeyMappings from
			// m.Parameters.
			m.Parameters = new object[] { Engine.FocusedTab.Module.KeyMappings };
		}
		public override void RegisterPluginExtensions()
		{
		}

		public override void UnloadModule()
		{
			base.UnloadModule();
			List<string> lines = new List<string>();
			// One line per label as "label;count", the format LoadSettings parses.
			foreach (string label in notifications.Keys)
				lines.Add(label + ";" + notifications[label]);
			File.WriteAllLines(pathToHistory, lines.ToArray());
		}
	}
}
