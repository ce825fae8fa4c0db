using System;
using System.ComponentModel;
using System.Xml;

namespace Proto.Core.Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// The value of node/element's attribute converted to T; the default when the node, the element
        /// or the attribute is missing or does not convert, and then modified is set so the settings
        /// are written out again.
        /// </summary>
        public static T SetFromAttribute<T>(XmlNode node, string element, string attribute, T defaultValue, ref bool modified)
        {
            return SetFromAttribute(node == null ? null : node[element], attribute, defaultValue, ref modified);
        }

        /// <summary>
        /// The value of the node's own attribute converted to T, as the form above.
        /// </summary>
        public static T SetFromAttribute<T>(XmlNode node, string attribute, T defaultValue, ref bool modified)
        {
            try
            {
                if (node != null && node.Attributes[attribute] != null)
                    return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(node.Attributes[attribute].Value);
            }
            catch (Exception)
            {
            }
            modified = true;
            return defaultValue;
        }
    }
}
