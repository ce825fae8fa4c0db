using System;
using System.Collections.Generic;
using System.Xml;
using Proto.Core;

namespace Proto.Plugins.Calculator
{
    /// <summary>
    /// The calculator: alt 1 opens it; its settings (Calculator.xml) keep the history and the unit
    /// conversions, each a "from->to" factor.
    /// </summary>
    public class CalcModule : Module
    {
        public override string Name                  { get { return "Calculator"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return "Arithmetic, functions, md5 (\"md5 text\"), unit conversion (\"c 10 km in m\" or \"10 km in m\") and currency (\"m 10 EUR in USD\")."; } }
        public override bool AllowOnlyOneInstance    { get { return true; } }
        public override bool HasSettings             { get { return true; } }
        public override Type TabType                 { get { return typeof(CalcView); } }
        public override string VersionNumber         { get { return "0.5"; } }

        private static readonly string[] defaultConversions = new string[]
        {
            "km->m", "1000", "m->cm", "100", "cm->mm", "10", "mi->km", "1.609344", "yd->ft", "3", "ft->in", "12", "in->cm", "2.54",
            "t->kg", "1000", "kg->g", "1000", "lb->kg", "0.45359237", "oz->g", "28.349523125",
            "l->ml", "1000", "gal->l", "3.785411784",
            "day->h", "24", "h->min", "60", "min->s", "60",
            "TB->GB", "1024", "GB->MB", "1024", "MB->KB", "1024", "KB->B", "1024"
        };

        private Dictionary<string, string> conversions = DefaultConversions();

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 1", Name, "CreateNewTab");
            KeyMappings["Return"] = "Evaluate";
            KeyMappings["ctrl Back"] = "ClearLine";
            KeyMappings["ctrl A"] = "SelectAll";
            KeyMappings["ctrl C"] = "CopyLineToClipboard";
            KeyMappings["ctrl shift C"] = "CopyResultToClipboard";
            KeyMappings["ctrl V"] = "PasteFromClipboard";
            KeyMappings["Up"] = "HistoryGoBack";
            KeyMappings["Down"] = "HistoryGoForward";
            KeyMappings["shift Delete"] = "DeleteHistoryEntry";
            KeyMappings["ctrl shift Delete"] = "DeleteAllHistory";
        }

        protected override void PreparePluginForUsage()
        {
            // a first run has no Calculator.xml: the default conversions apply and are written out
            CalcView.History = new List<string>();
            CalcView.ValueConverter = new ValueConverter(conversions);
            SettingsNeedSaving = !System.IO.File.Exists(SettingsFile);
        }

        private static Dictionary<string, string> DefaultConversions()
        {
            var conversions = new Dictionary<string, string>();
            for (int i = 0; i < defaultConversions.Length; i += 2)
                conversions[defaultConversions[i]] = defaultConversions[i + 1];
            return conversions;
        }

        protected override void LoadSettings(XmlNode node)
        {
            var history = new List<string>();
            foreach (XmlNode entry in node.SelectNodes("history/entry"))
                history.Add(entry.InnerText);

            XmlNodeList units = node.SelectNodes("conversions/conversion");
            var loaded = units.Count == 0 ? DefaultConversions() : new Dictionary<string, string>();
            foreach (XmlNode unit in units)
                if (unit.Attributes["units"] != null && unit.Attributes["factor"] != null)
                    loaded[unit.Attributes["units"].Value] = unit.Attributes["factor"].Value;

            conversions = loaded;
            CalcView.History = history;
            CalcView.ValueConverter = new ValueConverter(conversions);
            SettingsNeedSaving |= units.Count == 0;
        }

        protected override void SaveSettings(XmlWriter writer)
        {
            writer.WriteStartElement("history");
            foreach (string entry in CalcView.History.ToArray())
                writer.WriteElementString("entry", entry);
            writer.WriteEndElement();

            writer.WriteComment(" units=\"from->to\": one from is factor times to ");
            writer.WriteStartElement("conversions");
            foreach (var conversion in conversions)
            {
                writer.WriteStartElement("conversion");
                writer.WriteAttributeString("units", conversion.Key);
                writer.WriteAttributeString("factor", conversion.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
