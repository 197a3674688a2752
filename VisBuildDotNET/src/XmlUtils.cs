/*
 * Reads XML attribute values while tolerating a missing (null) attribute.
 */
using System.Xml;

namespace VisBuildDotNET
{
    class XmlUtils
    {
        public static string AttrValue(XmlAttribute attr)
        {
            return AttrValue(attr, "");
        }

        public static string AttrValue(XmlAttribute attr, string defVal)
        {
            // A null attribute yields defVal, and the one-argument overload passes an empty
            // string.
            if (attr != null)
                return attr.Value;
            return defVal;
        }
    }
}
