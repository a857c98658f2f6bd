// Stand-in for the Q-SYS Core (a device, not rebuilt here): listens on 127.0.0.1:1710, prints each
// message it receives and sends, and answers the library's JSON-RPC from a small design file.
// Usage: dotnet run --project stubs/CoreStandIn [-- [DESIGN.json] [USER PIN]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreStandIn
{
	class Control
	{
		public string Name, String;
		public decimal Value, Min, Max;
		public List<string> Choices;

		public decimal Position => Max > Min ? (Value - Min) / (Max - Min) : 0;

		/// <summary>Value, or Position mapped through Min/Max, or a string Value for text and list controls.</summary>
		public void Set(JToken value, JToken position)
		{
			if (value != null && value.Type == JTokenType.String)
				String = (string)value;
			else
			{
				Value = value != null ? (decimal)value : Min + (decimal)position * (Max - Min);
				String = Value.ToString("0.#");
			}
		}

		public JObject State(string component)
		{
			var o = new JObject { ["Name"] = Name, ["Value"] = Value, ["Position"] = Position, ["String"] = String };
			if (Choices != null) o["Choices"] = new JArray(Choices);
			if (component != null) o["Component"] = component;
			return o;
		}
	}

	class Design
	{
		public List<Control> Controls = new List<Control>();
		public List<ComponentDesign> Components = new List<ComponentDesign>();
		public List<string> Snapshots = new List<string>();
	}

	class ComponentDesign
	{
		public string Name;
		public List<Control> Controls = new List<Control>();
	}

	class Program
	{
		static Design design;
		static string user, pin;
		static readonly object state = new object();
		static readonly Dictionary<string, Dictionary<string, (decimal, string)>> snapshots = new Dictionary<string, Dictionary<string, (decimal, string)>>();

		static void Main(string[] args)
		{
			string file = args.Length % 2 == 1 ? args[0] : Path.Combine(AppContext.BaseDirectory, "design.json");
			design = JsonConvert.DeserializeObject<Design>(File.ReadAllText(file));
			if (args.Length >= 2) { user = args[args.Length - 2]; pin = args[args.Length - 1]; }
			// Listens only on the loopback address, so only this machine can connect, unlike a
			// Core on the network.
			var listener = new TcpListener(IPAddress.Loopback, 1710);
			listener.Start();
			Console.WriteLine("Core stand-in listening on 127.0.0.1:1710, design " + file);
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => new Connection(client).Run()) { IsBackground = true }.Start();
			}
		}

		static Control Find(string component, string name)
		{
			var controls = component == null ? design.Controls : design.Components.FirstOrDefault(c => c.Name == component)?.Controls;
			var control = controls?.FirstOrDefault(c => c.Name == name);
			if (control == null)
				throw new RpcError(8, "Unknown control " + (component == null ? name : component + "." + name));
			return control;
		}

		static IEnumerable<(string, Control)> AllControls()
		{
			return design.Controls.Select(c => ((string)null, c))
				.Concat(design.Components.SelectMany(m => m.Controls.Select(c => (m.Name, c))));
		}

		class RpcError : Exception
		{
			public int Code;
			public RpcError(int code, string message) : base(message) { Code = code; }
		}

		class Connection
		{
			readonly TcpClient client;
			readonly Dictionary<string, Dictionary<(string, string), string>> groups = new Dictionary<string, Dictionary<(string, string), string>>();
			readonly Dictionary<string, Timer> polls = new Dictionary<string, Timer>();

			public Connection(TcpClient client) { this.client = client; }

			public void Run()
			{
				Console.WriteLine("Client connected");
				var stream = client.GetStream();
				Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = "EngineStatus", ["params"] = Status() });
				var pending = new StringBuilder();
				var buffer = new byte[8192];
				int n;
				try
				{
					while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						pending.Append(Encoding.UTF8.GetString(buffer, 0, n));
						string text = pending.ToString();
						int end;
						while ((end = text.IndexOf('\0')) >= 0)
						{
							Handle(text.Substring(0, end));
							text = text.Substring(end + 1);
						}
						pending.Clear().Append(text);
					}
				}
				catch (IOException) { }
				lock (state)
					foreach (var t in polls.Values) t.Dispose();
				Console.WriteLine("Client disconnected");
			}

			void Send(JObject message)
			{
				string text = message.ToString(Formatting.None);
				Console.WriteLine("-> " + text);
				lock (client)
					try { client.GetStream().Write(Encoding.UTF8.GetBytes(text + "\0")); }
					catch (Exception) { }
			}

			static JObject Status()
			{
				// Always the same fixed status, always Active; a real Core reports its own
				// platform, design and changing engine state.
				return new JObject { ["Platform"] = "Core Stand-in", ["State"] = "Active", ["DesignName"] = "StandInDesign",
					["DesignCode"] = "standin01", ["IsRedundant"] = false, ["IsEmulator"] = true };
			}

			void Handle(string text)
			{
				if (text.Trim().Length == 0) return;
				Console.WriteLine("<- " + text);
				JToken id = null;
				try
				{
					var request = JObject.Parse(text);
					id = request["id"];
					JToken result;
					lock (state)
						result = Answer((string)request["method"], request["params"] as JObject);
					Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result });
				}
				catch (RpcError e)
				{
					Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = e.Code, ["message"] = e.Message } });
				}
				catch (Exception e) when (e is JsonException || e is InvalidCastException || e is NullReferenceException || e is ArgumentException)
				{
					Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = -32602, ["message"] = "Invalid params: " + e.Message } });
				}
			}

			JToken Answer(string method, JObject p)
			{
				switch (method)
				{
					case "StatusGet":
						return Status();
					case "Logon":
						return user != null && (string)p["User"] == user && (string)p["Password"] == pin;
					case "Control.Set":
						{
							var control = Find(null, (string)p["Name"]);
							// Any Ramp in the request is ignored and the value is set at once,
							// where a real Core ramps to it over the given seconds.
							control.Set(p["Value"], p["Position"]);
							return new JArray(control.State(null));
						}
					case "Component.Set":
						foreach (var c in p["Controls"])
							Find((string)p["Name"], (string)c["Name"]).Set(c["Value"], c["Position"]);
						return true;
					case "ChangeGroup.AddControl":
					case "ChangeGroup.AddComponentControl":
						{
							var group = Group((string)p["Id"]);
							string component = (string)p["Component"]?["Name"];
							var names = component == null ? p["Controls"].Select(c => (string)c) : p["Component"]["Controls"].Select(c => (string)c["Name"]);
							foreach (var name in names)
							{
								Find(component, name);
								group.TryAdd((component, name), null);
							}
							return true;
						}
					case "ChangeGroup.Remove":
						foreach (var name in p["Controls"])
							Group((string)p["Id"]).Remove((null, (string)name));
						return true;
					case "ChangeGroup.AutoPoll":
						{
							string groupId = (string)p["Id"];
							Group(groupId);
							if (polls.TryGetValue(groupId, out var old)) old.Dispose();
							int ms = (int)((double)p["Rate"] * 1000);
							polls[groupId] = new Timer(_ => Push(groupId), null, ms, ms);
							return true;
						}
					case "Snapshot.Save":
						snapshots[Snapshot(p)] = AllControls().ToDictionary(e => e.Item1 + "/" + e.Item2.Name, e => (e.Item2.Value, e.Item2.String));
						return true;
					case "Snapshot.Load":
						{
							if (!snapshots.TryGetValue(Snapshot(p), out var values))
								throw new RpcError(9, "Nothing saved in bank " + p["Bank"] + " of snapshot " + p["Name"]);
							// Ramp is ignored here too and values jump at once, unlike a real
							// Core. Only banks saved while this process runs can be loaded, since
							// nothing is kept from the Core's own stored snapshots.
							foreach (var (component, control) in AllControls())
								(control.Value, control.String) = values[component + "/" + control.Name];
							return true;
						}
					default:
						throw new RpcError(-32601, "Method not found: " + method);
				}
			}

			static string Snapshot(JObject p)
			{
				if (!design.Snapshots.Contains((string)p["Name"]))
					throw new RpcError(9, "Unknown snapshot " + p["Name"]);
				return p["Name"] + "/" + (int)p["Bank"];
			}

			Dictionary<(string, string), string> Group(string id)
			{
				if (!groups.TryGetValue(id, out var group))
					groups[id] = group = new Dictionary<(string, string), string>();
				return group;
			}

			/// <summary>Pushes the group's controls that changed since the last push (all of them the first time).</summary>
			void Push(string groupId)
			{
				var changes = new JArray();
				lock (state)
				{
					var group = groups[groupId];
					foreach (var key in group.Keys.ToList())
					{
						var now = Find(key.Item1, key.Item2).State(key.Item1);
						string text = now.ToString(Formatting.None);
						if (group[key] != text)
						{
							group[key] = text;
							changes.Add(now);
						}
					}
				}
				if (changes.Count > 0)
					Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = "ChangeGroup.Poll",
						["params"] = new JObject { ["Id"] = groupId, ["Changes"] = changes } });
			}
		}
	}
}
