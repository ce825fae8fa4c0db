using System;
using System.Net;
using System.Xml;
using Proto.Themes;

namespace Proto.Core
{
    /// <summary>
    /// The program itself as a module: its window settings (Settings/Proto.xml), theme and layout,
    /// and the global keys of the tab operations.
    /// </summary>
    public class ProtoModule : Module
    {
        public static bool HideOnLostFocus = false;
        public static int WindowOpacity = 100;
        public static bool ShowTabNum = false;
        public static bool TextRender = false;
        public static bool CheckForNewVersionAtStartup = true;

        private static string proxy = "";
        private static string themeName = "Zune";
        private static string layoutName = "StandardLayout";

        public override string Name { get { return "Proto"; } }
        public override string ModuleDescription { get { return "Proto itself: switching, moving and closing tabs, jobs and the window."; } }
        public override bool AllowOnlyOneInstance { get { return true; } }
        public override string VersionNumber { get { return Engine.Version; } }
        public override bool HasSettings { get { return true; } }
        public override bool Disabled { get { return false; } }
        public override Type TabType { get { return null; } }

        /// <summary>
        /// The proxy set in Proto.xml ("host:port" or a URL), null when none is set.
        /// </summary>
        public static IWebProxy GetProxy(string url)
        {
            if (string.IsNullOrEmpty(proxy))
                return null;
            return new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy);
        }

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("ctrl Tab", Name, "GoToNextTab");
            Engine.RegisterGlobalKey("ctrl shift Tab", Name, "GoToPrevTab");
            Engine.RegisterGlobalKey("ctrl shift Left", Name, "MoveTabToLeft");
            Engine.RegisterGlobalKey("ctrl shift Right", Name, "MoveTabToRight");
            Engine.RegisterGlobalKey("ctrl W", Name, "CloseActiveTab");
            Engine.RegisterGlobalKey("ctrl K", Name, "KillThreadNow");
            Engine.RegisterGlobalKey("ctrl M", Name, "CenterToScreen");
            Engine.RegisterGlobalKey("ctrl alt H", Name, "HideApp");
        }

        protected override void PreparePluginForUsage()
        {
            // a first run has no Proto.xml: the defaults apply and are written out
            SettingsNeedSaving = !System.IO.File.Exists(SettingsFile);
            // the defaults apply first, so a Proto.xml that is missing or can't be read still gives a theme and layout
            ApplyThemeAndLayout();
        }

        protected override void LoadSettings(XmlNode node)
        {
            bool modified = false;
            HideOnLostFocus = Utilities.Utils.SetFromAttribute(node, "window", "hideOnLostFocus", HideOnLostFocus, ref modified);
            WindowOpacity = Utilities.Utils.SetFromAttribute(node, "window", "opacity", WindowOpacity, ref modified);
            ShowTabNum = Utilities.Utils.SetFromAttribute(node, "window", "showTabNumbers", ShowTabNum, ref modified);
            TextRender = Utilities.Utils.SetFromAttribute(node, "window", "textRender", TextRender, ref modified);
            CheckForNewVersionAtStartup = Utilities.Utils.SetFromAttribute(node, "update", "checkAtStartup", CheckForNewVersionAtStartup, ref modified);
            proxy = Utilities.Utils.SetFromAttribute(node, "proxy", "address", proxy, ref modified);
            string theme = Utilities.Utils.SetFromAttribute(node, "theme", "name", themeName, ref modified);
            string layout = Utilities.Utils.SetFromAttribute(node, "theme", "layout", layoutName, ref modified);
            if (theme != themeName || layout != layoutName || GuiManager.Theme == null)
            {
                themeName = theme;
                layoutName = layout;
                ApplyThemeAndLayout();
            }
            if (GuiManager.MainWindow != null && GuiManager.MainWindow.IsHandleCreated)
                GuiManager.MainWindow.BeginInvoke(new Action(() => GuiManager.MainWindow.Opacity = WindowOpacity * 0.01f));
            SettingsNeedSaving |= modified;
        }

        protected override void SaveSettings(XmlWriter writer)
        {
            writer.WriteStartElement("window");
            writer.WriteAttributeString("hideOnLostFocus", HideOnLostFocus.ToString());
            writer.WriteAttributeString("opacity", WindowOpacity.ToString());
            writer.WriteAttributeString("showTabNumbers", ShowTabNum.ToString());
            writer.WriteAttributeString("textRender", TextRender.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("update");
            writer.WriteAttributeString("checkAtStartup", CheckForNewVersionAtStartup.ToString());
            writer.WriteEndElement();

            writer.WriteComment(" proxy for every web request, e.g. 127.0.0.1:8080; empty for none ");
            writer.WriteStartElement("proxy");
            writer.WriteAttributeString("address", proxy);
            writer.WriteEndElement();

            writer.WriteComment(" layouts: StandardLayout/StandardLayoutv2/StandardLayoutv3/StandardLayoutv4/BreezeLayout/MudLayout ");
            writer.WriteStartElement("theme");
            writer.WriteAttributeString("name", themeName);
            writer.WriteAttributeString("layout", layoutName);
            writer.WriteEndElement();
        }

        private static void ApplyThemeAndLayout()
        {
            Theme.LoadTheme(themeName);
            GuiManager.Layout = Layout.LoadLayout(layoutName);
            GuiManager.RefreshMainWindow();
        }

        public void ExitProto(Message m)
        {
            Engine.ExitProto(m);
        }

        public void BringToTop(Message m)
        {
            GuiManager.IsProtoVisible = true;
        }

        public void HideApp(Message m)
        {
            Engine.HideApp(m);
        }

        public void GoToNextTab(Message m)
        {
            Engine.GoToNextTab();
        }

        public void GoToPrevTab(Message m)
        {
            Engine.GoToPrevTab();
        }

        public void MoveTabToLeft(Message m)
        {
            Engine.MoveTabToLeft();
        }

        public void MoveTabToRight(Message m)
        {
            Engine.MoveTabToRight();
        }

        public void CloseActiveTab(Message m)
        {
            Engine.CloseActiveTab();
        }

        public void KillThreadNow(Message m)
        {
            Engine.KillThreadNow();
        }

        public void CenterToScreen(Message m)
        {
            Engine.CenterToScreen();
        }
    }
}
