// Stand-in for the book store's server: the BOR encoder (the converter's part), writing the format
// documented at the top of 002_BookStore/src/BOR.cs, and the JSON-to-value mapping for source files.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BookStoreService
{
    public static class Bor
    {
        /// <summary>
        /// null, bool, int, float, string, int[], IDictionary (table) and IList (list): the values
        /// that FromJson and BookConverter make (the format's vector tags are not written).
        /// </summary>
        public static byte[] Encode(object value)
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(new byte[] { (byte)'B', (byte)'O', (byte)'R', 1 });
            Write(w, value);
            return s.ToArray();
        }

        static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case bool b: w.Write((byte)(b ? 2 : 1)); break;
                case int i: w.Write((byte)3); w.Write(i); break;
                case float f: w.Write((byte)4); w.Write(f); break;
                case string text: w.Write((byte)5); w.Write(text); break;
                case int[] ints:
                    w.Write((byte)8);
                    w.Write7BitEncodedInt(ints.Length);
                    foreach (int i in ints) w.Write(i);
                    break;
                case IDictionary table:
                    w.Write((byte)7);
                    w.Write7BitEncodedInt(table.Count);
                    foreach (DictionaryEntry e in table) { Write(w, e.Key); Write(w, e.Value); }
                    break;
                case IList list:
                    w.Write((byte)6);
                    w.Write7BitEncodedInt(list.Count);
                    foreach (object item in list) Write(w, item);
                    break;
                default: throw new ArgumentException("BOR: cannot encode " + value.GetType());
            }
        }

        /// <summary>
        /// JSON to BOR values: object -> Hashtable, array -> ArrayList, a number written without a
        /// fraction or exponent -> int, other numbers -> float.
        /// </summary>
        public static object FromJson(JsonNode node)
        {
            if (node is JsonObject o) return new Hashtable(o.ToDictionary(kv => kv.Key, kv => FromJson(kv.Value)));
            if (node is JsonArray a) return new ArrayList(a.Select(FromJson).ToList());
            if (node == null) return null;
            switch (node.GetValueKind())
            {
                case JsonValueKind.String: return (string)node;
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
            }
            int i;
            return node.AsValue().TryGetValue(out i) ? (object)i : (float)node;
        }
    }
}
