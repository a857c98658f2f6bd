using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QSYSControlV4_2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QSYSControlV4_2.Tests
{
	/// <summary>
	/// Plays the core on 127.0.0.1:1710: records each NUL-terminated message the library sends and
	/// sends what the test tells it.
	/// </summary>
	sealed class LoopbackPeer : IDisposable
	{
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 1710);
		readonly BlockingCollection<JObject> received = new BlockingCollection<JObject>();
		Socket client;

		public LoopbackPeer()
		{
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Task.Run(AcceptLoop);
		}

		async Task AcceptLoop()
		{
			try
			{
				while (true)
				{
					var s = await listener.AcceptSocketAsync();
					client = s;
					_ = Task.Run(() => ReadLoop(s));
				}
			}
			catch (Exception) { }
		}

		void ReadLoop(Socket s)
		{
			var pending = new StringBuilder();
			var buffer = new byte[4096];
			try
			{
				int n;
				while ((n = s.Receive(buffer)) > 0)
				{
					pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
					string text = pending.ToString();
					int end;
					while ((end = text.IndexOf('\0')) >= 0)
					{
						received.Add(JObject.Parse(text.Substring(0, end)));
						text = text.Substring(end + 1);
					}
					pending.Clear().Append(text);
				}
			}
			catch (Exception) { }
		}

		/// <summary>The next message with this method; messages with other methods are skipped.</summary>
		public JObject Next(string method)
		{
			while (received.TryTake(out JObject m, 5000))
				if ((string)m["method"] == method)
					return m;
			throw new TimeoutException("no " + method + " from the library");
		}

		/// <summary>The params of the next message with this method, as compact JSON.</summary>
		public string NextParams(string method)
		{
			return Next(method)["params"].ToString(Newtonsoft.Json.Formatting.None);
		}

		public void Send(string json, string end = "\0")
		{
			Assert.True(SpinWait.SpinUntil(() => client != null, 5000), "the library did not connect");
			client.Send(Encoding.ASCII.GetBytes(json + end));
		}

		public void SendEngineStatus(string state)
		{
			Send("{\"jsonrpc\":\"2.0\",\"method\":\"EngineStatus\",\"params\":{\"Platform\":\"Core 110f\",\"State\":\""
				+ state + "\",\"DesignName\":\"Room\",\"DesignCode\":\"abc\",\"IsRedundant\":false,\"IsEmulator\":true}}");
		}

		public void CloseClient() { client.Shutdown(SocketShutdown.Both); client.Close(); client = null; }

		public void Dispose()
		{
			listener.Stop();
			client?.Close();
		}
	}

	/// <summary>
	/// A core joined as the host joins it, pointed at the peer; every delegate and event it raises is
	/// queued. Dispose points it away from the peer so it no longer reconnects there.
	/// </summary>
	sealed class HostCore : IDisposable
	{
		public readonly QSYSCore Core = new QSYSCore();
		public readonly BlockingCollection<ushort> Init = new BlockingCollection<ushort>();
		public readonly BlockingCollection<ushort> Errors = new BlockingCollection<ushort>();
		public readonly BlockingCollection<short> Connection = new BlockingCollection<short>();
		public readonly BlockingCollection<QSYSStatusChangeArgs> Status = new BlockingCollection<QSYSStatusChangeArgs>();

		public HostCore(ushort id, string address = "127.0.0.1")
		{
			Core.CoreID = id;
			Core.delInitialized = v => Init.Add(v);
			Core.delCoreErrors = v => Errors.Add(v);
			Core.onCoreChangeEvent += (o, e) => Connection.Add(e.Status);
			Core.onCoreStatusChangeEvent += (o, e) => Status.Add(e);
			Core._CoreIPAddress = address;
		}

		/// <summary>Connects to the peer and lets an active EngineStatus initialize the core.</summary>
		public static HostCore Initialized(LoopbackPeer peer, ushort id)
		{
			var core = new HostCore(id);
			Assert.Equal(1, Take(core.Connection));
			peer.SendEngineStatus("Active");
			Take(core.Status);
			core.WaitInitialized();
			return core;
		}

		/// <summary>delInitialized(1), then the core's own flag, which it sets just after that call.</summary>
		public void WaitInitialized()
		{
			Assert.Equal(1, Take(Init));
			Assert.True(SpinWait.SpinUntil(() => Core.Init == 1, 5000));
		}

		public static T Take<T>(BlockingCollection<T> queue, int milliseconds = 5000)
		{
			Assert.True(queue.TryTake(out T item, milliseconds), "nothing came back");
			return item;
		}

		public void Dispose() { Core._CoreIPAddress = "127.0.0.3"; }
	}
}
