using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Typed reads of the Hashtables that BOR, JSON and the prefs give. A missing key, a null value
/// or a value that cannot be converted gives the default. Numbers convert between each other
/// (a fraction is cut off toward zero) and from strings; bools also from numbers and "1"/"0";
/// arrays and List&lt;T&gt; from any list, item by item; Vector2/3/4 from a vector or a list of
/// numbers; DateTime from a string or unix seconds (UTC).
/// Colors come from a Color32, a Color, a hex string "RRGGBB" or "RRGGBBAA" (with or without '#'),
/// or a list of 3 or 4 numbers 0-255.
/// </summary>
public static class HashtableExtensions
{
	public static T Get<T>(this Hashtable table, object key)
	{
		return Get(table, key, default(T));
	}

	public static T Get<T>(this Hashtable table, object key, T def)
	{
		object value = key == null ? null : Convert(table[key], typeof(T));
		return value == null ? def : (T)value;
	}

	public static int GetInt(this Hashtable table, object key, int def = 0)
	{
		return Get(table, key, def);
	}

	public static float GetFloat(this Hashtable table, object key, float def = 0f)
	{
		return Get(table, key, def);
	}

	public static Color32 GetColor32(this Hashtable table, object key, Color def)
	{
		return Get<Color32>(table, key, def);
	}

	/// <summary>
	/// The alpha of the color (read or default) is multiplied by opacity.
	/// </summary>
	public static Color32 GetColor32(this Hashtable table, object key, Color def, float opacity)
	{
		Color32 color = GetColor32(table, key, def);
		color.a = (byte)Mathf.Clamp(color.a * opacity, 0f, 255f);
		return color;
	}

	public static Hashtable AddValue(this Hashtable table, object key, object value)
	{
		table[key] = value;
		return table;
	}

	/// <summary>
	/// Takes keys and values in turn: key1, value1, key2, value2...
	/// </summary>
	public static Hashtable AddValues(this Hashtable table, params object[] keysAndValues)
	{
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			table[keysAndValues[i]] = keysAndValues[i + 1];
		}
		return table;
	}

	public static Dictionary<string, object> ToDictionary(this Hashtable table)
	{
		var dictionary = new Dictionary<string, object>();
		foreach (DictionaryEntry entry in table)
		{
			dictionary[System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = entry.Value;
		}
		return dictionary;
	}

	/// <summary>
	/// The value as the type, or null when it is null or cannot be converted.
	/// </summary>
	static object Convert(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value))
		{
			return value;
		}
		var list = value as IList;
		if (type.IsArray && list != null)
		{
			var array = Array.CreateInstance(type.GetElementType(), list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				array.SetValue(Convert(list[i], type.GetElementType()), i);
			}
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && list != null)
		{
			var result = (IList)Activator.CreateInstance(type);
			foreach (var item in list)
			{
				result.Add(Convert(item, type.GetGenericArguments()[0]));
			}
			return result;
		}
		if (type == typeof(ArrayList) && list != null)
		{
			return new ArrayList(list);
		}
		if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4))
		{
			var floats = Floats(value);
			if (floats == null) return null;
			if (type == typeof(Vector2)) return new Vector2(floats[0], floats[1]);
			if (type == typeof(Vector3)) return new Vector3(floats[0], floats[1], floats[2]);
			return new Vector4(floats[0], floats[1], floats[2], floats[3]);
		}
		if (type == typeof(Color32) || type == typeof(Color))
		{
			object color = ToColor32(value);
			if (color == null) return null;
			return type == typeof(Color) ? (object)(Color)(Color32)color : color;
		}
		if (type == typeof(DateTime) && !(value is string) && value is IConvertible)
		{
			var seconds = Convert(value, typeof(double));
			return seconds == null ? null : (object)new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)seconds);
		}
		if (type == typeof(bool) && value is string)
		{
			var s = ((string)value).Trim();
			if (s == "1") return true;
			if (s == "0") return false;
		}
		if (!(value is IConvertible) || !(type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)))
		{
			return null;
		}
		try
		{
			if ((value is float || value is double || value is decimal) && type != typeof(string) && type != typeof(bool) && type != typeof(float) && type != typeof(double) && type != typeof(decimal))
			{
				value = Math.Truncate(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
		catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
		{
			return null;
		}
	}

	static float[] Floats(object value)
	{
		if (value is Vector2) { var v = (Vector2)value; return new[] { v.x, v.y, 0f, 0f }; }
		if (value is Vector3) { var v = (Vector3)value; return new[] { v.x, v.y, v.z, 0f }; }
		if (value is Vector4) { var v = (Vector4)value; return new[] { v.x, v.y, v.z, v.w }; }
		var list = value as IList;
		if (list == null) return null;
		var floats = new float[Math.Max(4, list.Count)];
		for (int i = 0; i < list.Count; i++)
		{
			var item = Convert(list[i], typeof(float));
			if (item == null) return null;
			floats[i] = (float)item;
		}
		return floats;
	}

	/// <summary>
	/// "RRGGBB" or "RRGGBBAA", with or without '#'; null for anything else.
	/// </summary>
	internal static Color32? HexColor32(string hex)
	{
		hex = hex.TrimStart('#');
		uint rgba;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba)) return null;
		if (hex.Length == 6) rgba = (rgba << 8) | 0xff;
		return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
	}

	static object ToColor32(object value)
	{
		if (value is Color) return (Color32)(Color)value;
		var s = value as string;
		if (s != null) return HexColor32(s);
		var list = value as IList;
		if (list == null || list.Count < 3) return null;
		var rgba = new byte[] { 0, 0, 0, 255 };
		for (int i = 0; i < list.Count && i < 4; i++)
		{
			var item = Convert(list[i], typeof(byte));
			if (item == null) return null;
			rgba[i] = (byte)item;
		}
		return new Color32(rgba[0], rgba[1], rgba[2], rgba[3]);
	}
}

// Two player files import this namespace; the extensions above are global so that every caller
// (global, BookPlayer and BookStore code) sees them.
namespace BookPlayer.Extensions
{
}
