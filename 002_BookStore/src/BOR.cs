using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// BOR, the project's binary format of catalogue and book data (data.bor, out.data, *.borlzf). A BOR file is the four bytes 'B' 'O' 'R' 1, then one value.
/// A value is a tag byte and its payload. Numbers are little-endian. N is a count written as an
/// unsigned LEB128 varint (7 bits a byte, low bits first, high bit set on all but the last byte).
///   0 null          1 false          2 true
///   3 int32 (4 bytes)                    -> int
///   4 float32 (4 bytes)                  -> float
///   5 string: N, then N bytes of UTF-8   -> string
///   6 list: N, then N values             -> ArrayList
///   7 table: N, then N (key, value) pairs; keys are values (string or int) -> Hashtable
///   8 int array: N, then N int32         -> int[]
///   9 Vector2: 2 float32   10 Vector3: 3 float32   11 Vector4: 4 float32
///  12 Color32: 4 bytes r, g, b, a       -> Color32 (boxed)
/// Other types are read through Hashtable.Get&lt;T&gt;: typed arrays (Vector3[], ...) from lists,
/// DateTime from a string or unix seconds.
/// Decode returns null for bytes that are not BOR (no header, unknown tag, cut short).
/// </summary>
public static class BOR
{
	public static object Decode(byte[] bytes)
	{
		if (bytes == null || bytes.Length < 5 || bytes[0] != 'B' || bytes[1] != 'O' || bytes[2] != 'R' || bytes[3] != 1)
		{
			return null;
		}
		try
		{
			return Read(new BinaryReader(new MemoryStream(bytes, 4, bytes.Length - 4)));
		}
		catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is FormatException || e is ArgumentException)
		{
			return null;
		}
	}

	static object Read(BinaryReader reader)
	{
		byte tag = reader.ReadByte();
		switch (tag)
		{
			case 0: return null;
			case 1: return false;
			case 2: return true;
			case 3: return reader.ReadInt32();
			case 4: return reader.ReadSingle();
			case 5: return reader.ReadString();
			case 6:
			{
				int count = ReadCount(reader);
				var list = new ArrayList(count);
				for (int i = 0; i < count; i++) list.Add(Read(reader));
				return list;
			}
			case 7:
			{
				int count = ReadCount(reader);
				var table = new Hashtable(count);
				for (int i = 0; i < count; i++)
				{
					object key = Read(reader);
					table[key] = Read(reader);
				}
				return table;
			}
			case 8:
			{
				var array = new int[ReadCount(reader)];
				for (int i = 0; i < array.Length; i++) array[i] = reader.ReadInt32();
				return array;
			}
			case 9: return new Vector2(reader.ReadSingle(), reader.ReadSingle());
			case 10: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			case 11: return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			case 12: return new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
			default: throw new InvalidDataException("BOR: unknown tag " + tag);
		}
	}

	/// <summary>
	/// Every item takes at least one byte, so a count above the bytes left is not BOR.
	/// </summary>
	static int ReadCount(BinaryReader reader)
	{
		int count = reader.Read7BitEncodedInt();
		if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position)
		{
			throw new InvalidDataException("BOR: bad count");
		}
		return count;
	}
}
