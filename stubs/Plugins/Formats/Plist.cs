// Stand-in for the global Plist decoder the banner loader calls (Plist.Decode(byte[])): reads an
// XML property list with System.Xml and returns its root value: dict -> Hashtable,
// array -> ArrayList, string -> string, integer -> int (long when it does not fit), real -> double,
// true/false -> bool, date -> DateTime (UTC), data -> byte[]. Binary plists are not read.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

public static class Plist
{
    public static object Decode(byte[] data)
    {
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        var doc = new XmlDocument { XmlResolver = null };
        using (XmlReader reader = XmlReader.Create(new MemoryStream(data), settings))
            doc.Load(reader);
        XmlElement root = doc.DocumentElement;
        if (root == null || root.Name != "plist") throw new FormatException("Plist: not an XML property list");
        foreach (XmlNode node in root.ChildNodes)
            if (node is XmlElement e) return Value(e);
        return null;
    }

    static object Value(XmlElement e)
    {
        switch (e.Name)
        {
            case "dict":
                var table = new Hashtable();
                string key = null;
                foreach (XmlNode node in e.ChildNodes)
                {
                    if (!(node is XmlElement child)) continue;
                    if (child.Name == "key") key = child.InnerText;
                    else if (key == null) throw new FormatException("Plist: dict value without a key");
                    else { table[key] = Value(child); key = null; }
                }
                return table;
            case "array":
                var list = new ArrayList();
                foreach (XmlNode node in e.ChildNodes)
                    if (node is XmlElement child) list.Add(Value(child));
                return list;
            case "string": return e.InnerText;
            case "integer":
                long n = long.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture);
                return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
            case "real": return double.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture);
            case "true": return true;
            case "false": return false;
            case "date": return DateTime.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            case "data": return Convert.FromBase64String(e.InnerText);
            default: throw new FormatException("Plist: unknown element <" + e.Name + ">");
        }
    }
}
