// Stand-in for the book store's server: the book converter. It turns a readable book source, the
// folder data/books/<key>/ with book.json and the asset files beside it, into the files of a book
// folder: the assets, out.data (the BOR of the book's root table; format at the top of
// 002_BookStore/src/BOR.cs, keys at the top of BookPlayer/Project.cs) and out.datalzf (out.data
// LZF-compressed). The root table is book.json read by Bor.FromJson, with two more rules the
// player needs: a list of integers becomes an int array and an object whose keys are all integers
// gets int keys. "files" lists the asset files; "converter_version" is 2 unless book.json says.
// A source file <key>.borlzf.json (same rules) becomes the asset <key>.borlzf: its BOR, LZF-compressed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace BookStoreService
{
    public static class BookConverter
    {
        public const string Source = "book.json";

        /// <summary>The book folder's files by relative name: the assets, out.data and out.datalzf.</summary>
        public static SortedDictionary<string, byte[]> Files(string sourceDir)
        {
            var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string f in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                string name = Path.GetRelativePath(sourceDir, f).Replace('\\', '/');
                if (name.EndsWith(".borlzf.json")) files[name[..^5]] = Lzf(Bor.Encode(Read(f)));
                else if (name != Source) files[name] = File.ReadAllBytes(f);
            }
            var root = (Hashtable)Read(Path.Combine(sourceDir, Source));
            root["files"] = new ArrayList(files.Keys);
            if (!root.ContainsKey("converter_version")) root["converter_version"] = 2;
            byte[] data = Bor.Encode(root);
            files["out.data"] = data;
            files["out.datalzf"] = Lzf(data);
            return files;
        }

        /// <summary>Writes the book folder of sourceDir to outDir.</summary>
        public static void Build(string sourceDir, string outDir)
        {
            foreach (var f in Files(sourceDir))
            {
                string path = Path.Combine(outDir, f.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, f.Value);
            }
        }

        // A source file's values: Bor.FromJson, then the two rules at the top.
        static object Read(string file)
        {
            return Fix(Bor.FromJson(JsonNode.Parse(File.ReadAllText(file))));
        }

        static object Fix(object value)
        {
            if (value is Hashtable table)
            {
                bool intKeys = table.Count > 0 && table.Keys.Cast<string>().All(k => int.TryParse(k, out _));
                var result = new Hashtable();
                foreach (DictionaryEntry e in table) result[intKeys ? int.Parse((string)e.Key) : e.Key] = Fix(e.Value);
                return result;
            }
            if (value is ArrayList list)
            {
                if (list.Count > 0 && list.Cast<object>().All(o => o is int)) return list.Cast<int>().ToArray();
                return new ArrayList(list.Cast<object>().Select(Fix).ToList());
            }
            return value;
        }

        /// <summary>
        /// LZF compression (the format Lzf.LZF.Decompress reads): literal runs of up to 32 bytes
        /// (control byte = length - 1) and back-references of 3 to 264 bytes up to 8192 bytes back
        /// (control byte = (length - 2) &lt;&lt; 5 | high bits of distance - 1, then a length byte
        /// when length - 2 &gt;= 7, then the low byte of distance - 1). Matches are found through
        /// the last position of each 3-byte sequence.
        /// </summary>
        public static byte[] Lzf(byte[] input)
        {
            var output = new MemoryStream();
            var literals = new List<byte>();
            var last = new Dictionary<int, int>();
            void Flush()
            {
                if (literals.Count == 0) return;
                output.WriteByte((byte)(literals.Count - 1));
                output.Write(literals.ToArray());
                literals.Clear();
            }
            int i = 0;
            while (i < input.Length)
            {
                int length = 0, offset = 0;
                if (i + 2 < input.Length)
                {
                    int key = input[i] << 16 | input[i + 1] << 8 | input[i + 2];
                    if (last.TryGetValue(key, out int from) && i - from - 1 < 8192)
                    {
                        offset = i - from - 1;
                        while (length < 264 && i + length < input.Length && input[from + length] == input[i + length]) length++;
                    }
                    last[key] = i;
                }
                if (length >= 3)
                {
                    Flush();
                    int n = length - 2;
                    output.WriteByte((byte)((Math.Min(n, 7) << 5) | (offset >> 8)));
                    if (n >= 7) output.WriteByte((byte)(n - 7));
                    output.WriteByte((byte)offset);
                    i += length;
                }
                else
                {
                    literals.Add(input[i++]);
                    if (literals.Count == 32) Flush();
                }
            }
            Flush();
            return output.ToArray();
        }
    }
}
