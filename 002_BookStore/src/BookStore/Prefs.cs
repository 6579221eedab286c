using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// Named key/value stores, each kept in the file &lt;persistentDataPath&gt;/prefs/&lt;name&gt;.bor
	/// as one BOR table (see BOR.cs); the static members work on the store named "prefs".
	/// Values are bool, int, float, string, int[], vectors, Color32, Hashtable and ArrayList
	/// (nested freely); other lists are kept as ArrayList (int lists as int[]), other values as
	/// their text; Get converts back to the type it asks for.
	/// </summary>
	public static class Prefs
	{
		public class Data
		{
			/// <summary>
			/// Set by every Set and DeleteKey; Save writes only when it is set.
			/// </summary>
			public bool dirty;

			readonly string path;
			Hashtable data = new Hashtable();

			/// <summary>
			/// A null path keeps the store in memory only.
			/// </summary>
			internal Data(string path)
			{
				this.path = path;
				if (path != null && File.Exists(path))
				{
					data = BOR.Decode(File.ReadAllBytes(path)) as Hashtable ?? new Hashtable();
				}
			}

			internal string Path { get { return path; } }

			public T Get<T>(string key)
			{
				return data.Get<T>(key);
			}

			public T Get<T>(string key, T def)
			{
				return data.Get(key, def);
			}

			public void Set(string key, object value)
			{
				data[key] = value;
				dirty = true;
			}

			public bool HasKey(string key)
			{
				return data.ContainsKey(key);
			}

			public void DeleteKey(string key)
			{
				data.Remove(key);
				dirty = true;
			}

			public void DeleteAll()
			{
				data.Clear();
				dirty = true;
			}

			/// <summary>
			/// The live table: changes to it are saved once dirty is set.
			/// </summary>
			public Hashtable GetData()
			{
				return data;
			}

			public void Save()
			{
				if (!dirty || path == null) return;
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					writer.Write(new byte[] { (byte)'B', (byte)'O', (byte)'R', 1 });
					Write(writer, data);
					File.WriteAllBytes(path, stream.ToArray());
				}
				dirty = false;
			}
		}

		static Data globalStore;

		/// <summary>
		/// Reads the named store from its file (empty when there is none). With temporary set the
		/// store lives in memory only: it starts empty and Save writes nothing.
		/// </summary>
		public static Data Load(string name, bool temporary = false)
		{
			return new Data(temporary ? null : FilePath(name));
		}

		public static T Get<T>(string key, T def)
		{
			return Global.Get(key, def);
		}

		public static void Set(string key, object value)
		{
			Global.Set(key, value);
		}

		public static bool HasKey(string key)
		{
			return Global.HasKey(key);
		}

		public static void Save()
		{
			Global.Save();
		}

		/// <summary>
		/// The "prefs" store, read again when the data path has changed.
		/// </summary>
		static Data Global
		{
			get
			{
				if (globalStore == null || globalStore.Path != FilePath("prefs")) globalStore = Load("prefs");
				return globalStore;
			}
		}

		static string FilePath(string name)
		{
			return System.IO.Path.Combine(Application.persistentDataPath, "prefs", name + ".bor");
		}

		/// <summary>
		/// Writes a value in BOR (tags as listed in BOR.cs).
		/// </summary>
		static void Write(BinaryWriter writer, object value)
		{
			if (value == null) writer.Write((byte)0);
			else if (value is bool) writer.Write((byte)((bool)value ? 2 : 1));
			else if (value is int || value is short || value is byte || value is long) { writer.Write((byte)3); writer.Write(Convert.ToInt32(value)); }
			else if (value is float || value is double) { writer.Write((byte)4); writer.Write(Convert.ToSingle(value)); }
			else if (value is string) { writer.Write((byte)5); writer.Write((string)value); }
			else if (value is Vector2) { var v = (Vector2)value; writer.Write((byte)9); writer.Write(v.x); writer.Write(v.y); }
			else if (value is Vector3) { var v = (Vector3)value; writer.Write((byte)10); writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); }
			else if (value is Vector4) { var v = (Vector4)value; writer.Write((byte)11); writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); writer.Write(v.w); }
			else if (value is Color32) { var c = (Color32)value; writer.Write((byte)12); writer.Write(new[] { c.r, c.g, c.b, c.a }); }
			else if (value is IDictionary)
			{
				var table = (IDictionary)value;
				writer.Write((byte)7);
				writer.Write7BitEncodedInt(table.Count);
				foreach (DictionaryEntry entry in table)
				{
					Write(writer, entry.Key);
					Write(writer, entry.Value);
				}
			}
			else if (value is System.Collections.Generic.IList<int>)
			{
				var list = (System.Collections.Generic.IList<int>)value;
				writer.Write((byte)8);
				writer.Write7BitEncodedInt(list.Count);
				foreach (int i in list) writer.Write(i);
			}
			else if (value is IList)
			{
				var list = (IList)value;
				writer.Write((byte)6);
				writer.Write7BitEncodedInt(list.Count);
				foreach (object item in list) Write(writer, item);
			}
			else { writer.Write((byte)5); writer.Write(Convert.ToString(value, CultureInfo.InvariantCulture)); }
		}
	}
}
