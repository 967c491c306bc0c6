// A stand-in for the player (networked mode), not the real thing and no renderer: the in-memory
// scene it serves, read from the plain scene-text subset, with field values kept as the bytes the
// client writes (one entry per element of an MF field, a single entry for an SF field).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Hermes;
using InstantReality.AEI;

namespace Player
{
	class Node
	{
		public int Handle;
		public string Name, Type;
		public List<Field> Fields = new List<Field>();
	}

	class Field
	{
		public int Handle;
		public string Name, Type;
		public short Access;
		public List<byte[]> Value = new List<byte[]>();
	}

	static class Scene
	{
		// The type names in the order of their codes (SFBool 1 … MFVec3f 20) and the byte size of
		// one element as stored; -1 is a string element (int32 length + UTF-8).
		static readonly string[] types_ = { "SFBool", "SFColor", "SFFloat", "SFImage", "SFInt32", "SFNode",
			"SFRotation", "SFString", "SFTime", "SFVec2f", "SFVec3f", "MFColor", "MFFloat", "MFInt32",
			"MFNode", "MFRotation", "MFString", "MFTime", "MFVec2f", "MFVec3f" };
		static readonly int[] sizes_ = { 1, 12, 4, 8, 4, 4, 16, 4, 8, 8, 12, 12, 4, 4, 4, 16, -1, 8, 8, 12 };
		// Declaration keywords, indexed by access code - 1 (1 inputOnly … 4 outputOnly).
		static readonly string[] kinds_ = { "eventIn", "field", "exposedField", "eventOut" };

		public static Dictionary<int, Node> Nodes = new Dictionary<int, Node>();
		public static Dictionary<int, Field> Fields = new Dictionary<int, Field>();
		static int lastHandle_ = 0;

		/// <summary>
		/// Parses scene text into new nodes, or returns null if it is not a scene.
		/// </summary>
		public static List<Node> Parse(string text)
		{
			List<string> t = new List<string>();
			foreach (Match m in Regex.Matches(Regex.Replace(text ?? "", "#[^\n]*", ""), @"[{}]|[^\s{}]+"))
				t.Add(m.Value);
			List<Node> nodes = new List<Node>();
			int i = 0;
			Func<string> next = () => i < t.Count && t[i] != "{" && t[i] != "}" ? t[i++] : null;
			while (i < t.Count)
			{
				Node node = new Node();
				node.Type = next();
				if (node.Type == "DEF")
				{
					node.Name = next();
					node.Type = next();
				}
				if (node.Type == null || i >= t.Count || t[i++] != "{")
					return null;
				while (i < t.Count && t[i] != "}")
				{
					Field f = new Field();
					f.Access = (short)(Array.IndexOf(kinds_, next()) + 1);
					f.Type = next();
					f.Name = next();
					if (f.Access == 0 || Array.IndexOf(types_, f.Type) < 0 || f.Name == null)
						return null;
					if (f.Type[0] == 'S')
						f.Value.Add(Zero(f.Type));
					node.Fields.Add(f);
				}
				if (i++ >= t.Count)
					return null;
				nodes.Add(node);
			}
			foreach (Node node in nodes)
			{
				Nodes[node.Handle = ++lastHandle_] = node;
				foreach (Field f in node.Fields)
					Fields[f.Handle = ++lastHandle_] = f;
			}
			return nodes;
		}

		/// <summary>
		/// Reads a file path or a file: URL; null if it can't be read or is not a scene.
		/// </summary>
		public static List<Node> Read(string url)
		{
			try
			{
				return Parse(File.ReadAllText(url.StartsWith("file:") ? new Uri(url).LocalPath : url));
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The field a name stands for in one direction: the field itself, or an exposed field
		/// as set_name (in) or name_changed (out).
		/// </summary>
		public static Field Find(Node node, string name, bool output)
		{
			if (node != null)
				foreach (Field f in node.Fields)
					if (f.Name == name && (f.Access == RegisterFieldReply.INPUT_OUTPUT
							|| f.Access == (output ? RegisterFieldReply.OUTPUT_ONLY : RegisterFieldReply.INPUT_ONLY))
						|| f.Access == RegisterFieldReply.INPUT_OUTPUT && name == (output ? f.Name + "_changed" : "set_" + f.Name))
						return f;
			return null;
		}

		static byte[] Zero(string type)
		{
			return new byte[Math.Max(sizes_[Array.IndexOf(types_, type)], 4)];
		}

		/// <summary>
		/// Stores a SetValue payload: the whole value (index -1) or one element of an MF field.
		/// </summary>
		public static void Set(Field f, int index, byte[] payload)
		{
			if (f.Type[0] == 'S')
			{
				if (index != -1)
					throw new InvalidDataException();
				f.Value[0] = payload;
			}
			else if (index == -1)
			{
				List<byte[]> value = new List<byte[]>();
				int size = sizes_[Array.IndexOf(types_, f.Type)];
				// A null MFNode array comes as an empty payload.
				int count = payload.Length == 0 ? 0 : BinaryPrimitives.ReadInt32BigEndian(payload);
				for (int n = 0, at = 4; n < count; n++)
				{
					int length = size < 0 ? 4 + BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(at)) : size;
					value.Add(payload.AsSpan(at, length).ToArray());
					at += length;
				}
				f.Value = value;
			}
			else
			{
				while (f.Value.Count <= index)
					f.Value.Add(Zero(f.Type));
				f.Value[index] = payload;
			}
		}

		/// <summary>
		/// The GetValue reply data: the whole value (index -1), one element (empty if out of
		/// range), or an SFImage's width/height/components (component 0/1/2).
		/// </summary>
		public static byte[] Get(Field f, int index, short component)
		{
			MemoryStream s = new MemoryStream();
			BigEndianBinaryWriter w = new BigEndianBinaryWriter(s);
			if (f.Type == "SFImage" && component >= 0 && component <= 2)
			{
				byte[] v = f.Value[0];
				w.Write(component == 2 ? v[6] : v[2 * component] << 8 | v[2 * component + 1]);
			}
			else if (index == -1)
			{
				if (f.Type[0] == 'M')
					w.Write(f.Value.Count);
				foreach (byte[] e in f.Value)
					WriteElement(w, f.Type, e);
			}
			else if (f.Type[0] == 'M' && index >= 0 && index < f.Value.Count)
				WriteElement(w, f.Type, f.Value[index]);
			return s.ToArray();
		}

		/// <summary>
		/// Node elements are stored as the bare handles the client sends and read back as handle,
		/// int32 length and UTF-8 type.
		/// </summary>
		static void WriteElement(BigEndianBinaryWriter w, string type, byte[] e)
		{
			Node node;
			if (!type.EndsWith("Node"))
				w.Write(e);
			else if (Nodes.TryGetValue(BinaryPrimitives.ReadInt32BigEndian(e), out node))
				WriteNode(w, node);
			else
				w.Write(0);
		}

		public static void WriteNode(BigEndianBinaryWriter w, Node node)
		{
			byte[] type = Encoding.UTF8.GetBytes(node.Type);
			w.Write(node.Handle);
			w.Write(type.Length);
			w.Write(type);
		}
	}
}
