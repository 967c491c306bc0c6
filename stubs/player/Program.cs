// A stand-in for the player (networked mode), not the real thing and no renderer: it listens on
// 127.0.0.1, serves any number of clients on one shared in-memory scene and answers the library's
// AEI messages (Hermes framing), notifies watchers and carries values along routes.
//   dotnet run --project stubs/player -- PORT [scene-file]     (PORT 0 = a free port)
// It stops when stdin closes or it is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Hermes;
using InstantReality.AEI;

namespace Player
{
	class Client
	{
		public Stream Stream;
		public HashSet<int> Watched = new HashSet<int>();
	}

	static class Program
	{
		static readonly object lock_ = new object();
		static List<Client> clients_ = new List<Client>();
		static List<Node> world_ = new List<Node>();
		static string worldURL_ = null;
		static List<Field[]> routes_ = new List<Field[]>();

		static int Main(string[] args)
		{
			// The AEI message types register themselves in BaseEvent's static fields.
			RuntimeHelpers.RunClassConstructor(typeof(BaseEvent).TypeHandle);
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			if (args.Length > 1 && (world_ = Scene.Read(worldURL_ = args[1])) == null)
			{
				Console.Error.WriteLine("cannot read the scene " + args[1]);
				return 1;
			}
			listener.Start();
			Console.WriteLine("listening on " + listener.LocalEndpoint);
			Console.Out.Flush();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
			Console.In.ReadToEnd();
			return 0;
		}

		static void Serve(TcpClient tcp)
		{
			Client client = new Client { Stream = tcp.GetStream() };
			try
			{
				Hermes.Event.Receive(client.Stream);
				new HelloEvent("AEI", "player stand-in", 2, 0).Send(client.Stream);
				lock (lock_)
					clients_.Add(client);
				while (true)
				{
					byte[] head = new byte[8];
					client.Stream.ReadExactly(head);
					byte[] frame = new byte[(head[4] << 24 | head[5] << 16 | head[6] << 8 | head[7])];
					head.CopyTo(frame, 0);
					client.Stream.ReadExactly(frame, 8, frame.Length - 8);
					lock (lock_)
						Handle(client, frame);
				}
			}
			catch (Exception)
			{
				// The client went away.
			}
			finally
			{
				lock (lock_)
					clients_.Remove(client);
				tcp.Close();
			}
		}

		static void Send(Client client, Hermes.Event e)
		{
			try
			{
				e.Send(client.Stream);
			}
			catch (Exception)
			{
				// A client that went away is dropped by its own thread.
			}
		}

		static void Handle(Client client, byte[] frame)
		{
			// SetValueRequest.GetFields reads only the count, so its records are decoded here:
			// int32 field, int32 index (-1 whole), u16 length, payload.
			if ((frame[8] << 8 | frame[9]) == SetValueRequest.TYPE_ID)
			{
				BigEndianBinaryReader r = new BigEndianBinaryReader(new MemoryStream(frame, 12, frame.Length - 12));
				int requestID = r.ReadInt32();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					int handle = r.ReadInt32();
					int index = r.ReadInt32();
					byte[] payload = r.ReadBytes(r.ReadUInt16());
					Field f;
					try
					{
						if (Scene.Fields.TryGetValue(handle, out f))
						{
							Scene.Set(f, index, payload);
							Changed(f, new HashSet<Field>(), Now());
						}
					}
					catch (Exception)
					{
						// A bad record is skipped; the reply still comes.
					}
				}
				Send(client, new SetValueReply(requestID));
				return;
			}
			Hermes.Event ev = Hermes.Event.Receive(new MemoryStream(frame));
			int id = ((BaseEvent)ev).RequestID;
			Node node;
			Field field;
			switch (ev)
			{
			case GetSysInfoRequest:
				Send(client, new GetSysInfoReply(id, "player stand-in", "1.0", 0, 0, worldURL_));
				break;
			case RegisterNodeRequest r:
				node = r.Name == null ? null : world_.Find(x => x.Name == r.Name);
				Send(client, new RegisterNodeReply(id) { Handle = node?.Handle ?? 0, NodeType = node?.Type });
				break;
			case RegisterFieldRequest r:
				Scene.Nodes.TryGetValue(r.Node, out node);
				field = Scene.Find(node, r.Name, r.AccessType == RegisterFieldRequest.EVENTOUT);
				Send(client, new RegisterFieldReply(id) { Handle = field?.Handle ?? 0, DataType = field?.Type,
					Name = field?.Name, AccessType = field?.Access ?? 0 });
				break;
			case GetSizeRequest r:
				Send(client, new GetSizeReply(id) { Size = Scene.Fields.TryGetValue(r.Field, out field) ? field.Value.Count : 0 });
				break;
			case GetValueRequest r:
				Send(client, new GetValueReply(id) { Data = Scene.Fields.TryGetValue(r.Field, out field)
					? Scene.Get(field, r.Index, r.Component) : null });
				break;
			case CreateVrmlFromStringRequest r:
				Send(client, new GetValueReply(id) { Data = Encode(Scene.Parse(r.VrmlString)) });
				break;
			case LoadUrlRequest r:
				Send(client, new StatusReply(id, Load(r.Url)));
				break;
			case CreateVrmlFromUrlRequest r:
				Send(client, new StatusReply(id, CreateVrmlFromUrl(r)));
				break;
			case RouteRequest r:
				Send(client, new StatusReply(id, Route(r)));
				break;
			case ReplaceWorldEvent r:
				world_ = new List<Node>();
				foreach (int handle in r.Nodes ?? new int[0])
					if (Scene.Nodes.TryGetValue(handle, out node))
						world_.Add(node);
				Initialized();
				break;
			case HandleEvent r:
				if (r.EventType == HandleEvent.TYPE_REGISTER_OUTSLOT_INTEREST)
					client.Watched.Add(r.Handle);
				if (r.EventType == HandleEvent.TYPE_UNREGISTER_OUTSLOT_INTEREST)
					client.Watched.Remove(r.Handle);
				break;
			}
			// SetDescriptionEvent and the rest need no answer.
		}

		static double Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		}

		/// <summary>
		/// Notifies the field's watchers and carries its value along each route from it.
		/// </summary>
		static void Changed(Field f, HashSet<Field> seen, double timestamp)
		{
			if (!seen.Add(f))
				return;
			foreach (Client c in clients_)
				if (c.Watched.Contains(f.Handle))
					Send(c, new OutSlotChangedEvent(0, f.Handle, timestamp));
			foreach (Field[] route in routes_)
				if (route[0] == f && route[1].Type == f.Type)
				{
					route[1].Value = new List<byte[]>(f.Value);
					Changed(route[1], seen, timestamp);
				}
		}

		static void Initialized()
		{
			foreach (Client c in clients_)
				Send(c, new InstantReality.AEI.BrowserEvent(0, InstantReality.AEI.BrowserEvent.ACTION_INITIALIZED));
		}

		/// <summary>
		/// CreateVrmlFromString's data: count, then handle, int32 length and UTF-8 type per node;
		/// null (empty) when the text is not a scene.
		/// </summary>
		static byte[] Encode(List<Node> nodes)
		{
			if (nodes == null)
				return null;
			MemoryStream s = new MemoryStream();
			BigEndianBinaryWriter w = new BigEndianBinaryWriter(s);
			w.Write(nodes.Count);
			foreach (Node node in nodes)
				Scene.WriteNode(w, node);
			return s.ToArray();
		}

		static List<Node> ReadAny(string[] urls, out string found)
		{
			foreach (string url in urls ?? new string[0])
			{
				List<Node> nodes = Scene.Read(found = url);
				if (nodes != null)
					return nodes;
			}
			found = null;
			return null;
		}

		static short Load(string[] urls)
		{
			string url;
			List<Node> nodes = ReadAny(urls, out url);
			if (nodes == null)
				return StatusReply.STATUS_INVALID_URL;
			world_ = nodes;
			worldURL_ = url;
			Initialized();
			return StatusReply.STATUS_OK;
		}

		static short CreateVrmlFromUrl(CreateVrmlFromUrlRequest r)
		{
			Node node;
			Scene.Nodes.TryGetValue(r.Node, out node);
			Field f = Scene.Find(node, r.EventIn, false);
			if (f == null || f.Type != "MFNode")
				return StatusReply.STATUS_UNKNOWN_INSLOT;
			string url;
			List<Node> nodes = ReadAny(r.Url, out url);
			if (nodes == null)
				return StatusReply.STATUS_INVALID_URL;
			f.Value = nodes.ConvertAll(n => new byte[] { (byte)(n.Handle >> 24), (byte)(n.Handle >> 16), (byte)(n.Handle >> 8), (byte)n.Handle });
			Changed(f, new HashSet<Field>(), Now());
			return StatusReply.STATUS_OK;
		}

		static short Route(RouteRequest r)
		{
			Node from, to;
			Scene.Nodes.TryGetValue(r.FromNode, out from);
			Scene.Nodes.TryGetValue(r.ToNode, out to);
			Field source = Scene.Find(from, r.EventOut, true);
			Field target = Scene.Find(to, r.EventIn, false);
			if (source == null)
				return StatusReply.STATUS_UNKNOWN_OUTSLOT;
			if (target == null)
				return StatusReply.STATUS_UNKNOWN_INSLOT;
			routes_.RemoveAll(x => x[0] == source && x[1] == target);
			if (r.AddRoute)
				routes_.Add(new Field[] { source, target });
			return StatusReply.STATUS_OK;
		}
	}
}
