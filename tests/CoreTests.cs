using System.Collections.Concurrent;
using QSYSControlV4_2;
using Xunit;
using static QSYSControlV4_2.Tests.HostCore;

namespace QSYSControlV4_2.Tests
{
	public class CoreTests
	{
		[Fact]
		public void ConnectsReportsLossAndRetries()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			// Connection reports 1 once the socket connects and 0 when the peer drops it.
			Assert.Equal(1, Take(host.Connection));
			peer.CloseClient();
			Assert.Equal(0, Take(host.Connection));
			// The reconnect gets 15 seconds instead of the default 5, so the core's retry has time
			// to come round.
			Assert.Equal(1, Take(host.Connection, 15000));
		}

		[Fact]
		public void NewAddressConnects()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1, "127.0.0.3");
			host.Core._CoreIPAddress = "127.0.0.1";
			while (Take(host.Connection) != 1) { }
		}

		[Fact]
		public void EngineStatusInitializesOnlyWhenActive()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			Assert.Equal(1, Take(host.Connection));
			peer.SendEngineStatus("Active");
			var status = Take(host.Status);
			// The JSON booleans come back as ushorts: IsRedundant false gives 0 and IsEmulator
			// true gives 1.
			Assert.Equal(("Core 110f", "Active", "Room", "abc", (ushort)0, (ushort)1),
				(status.Platform, status.State, status.DesignName, status.DesignCode, status.IsRedundant, status.IsEmulator));
			Assert.Equal(1, Take(host.Init));

			// A reply to a request (id 99) carrying a status result updates the status too;
			// Standby takes initialization back to 0.
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":99,\"result\":{\"Platform\":\"Core 110f\",\"State\":\"Standby\",\"DesignName\":\"Room\",\"DesignCode\":\"abc\",\"IsRedundant\":false,\"IsEmulator\":true}}");
			Assert.Equal("Standby", Take(host.Status).State);
			Assert.Equal(0, Take(host.Init));
		}

		[Fact]
		public void LogonDecidesInitialization()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			host.Core.User = "admin";
			host.Core.Pin = 123;
			Assert.Equal(1, Take(host.Connection));
			peer.SendEngineStatus("Active");
			// The ushort Pin 123 goes out as the string "123", and the Logon reply alone decides
			// Init.
			Assert.Equal("{\"User\":\"admin\",\"Password\":\"123\"}", peer.NextParams("Logon"));
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":100,\"result\":true}");
			Assert.Equal(1, Take(host.Init));
			// A later false Logon result drops Init back to 0.
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":100,\"result\":false}");
			Assert.Equal(0, Take(host.Init));
		}

		[Fact]
		public void CustomStringSentOnlyWhenValidJson()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			// The first string is cut off mid-object and should not be sent; the second is sent as
			// given, its id of 8 included.
			host.Core.QSYSCustomString("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":");
			host.Core.QSYSCustomString("{\"jsonrpc\":\"2.0\",\"id\":8,\"method\":\"Custom\"}");
			Assert.Equal(8, (int)peer.Next("Custom")["id"]);
		}

		[Fact]
		public void CountsDistinctErrorMessages()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			// Replace, not string.Format, fills in the message. The three errors go out in one
			// write, split only by the NULs, so the core must cut them apart itself.
			string error = "{\"jsonrpc\":\"2.0\",\"id\":1001,\"error\":{\"code\":8,\"message\":\"{0}\"}}";
			peer.Send(error.Replace("{0}", "Unknown control A") + "\0" + error.Replace("{0}", "Unknown control A") + "\0"
				+ error.Replace("{0}", "Unknown control B"));
			// A, A, B gives counts 1 and 2: the repeated A adds no report.
			Assert.Equal(1, Take(host.Errors));
			Assert.Equal(2, Take(host.Errors));
			// No third count may arrive within half a second.
			Assert.False(host.Errors.TryTake(out _, 500));
		}

		[Fact]
		public void ComponentControlFeedback()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			var component = new QSYSNamedComponent { Component = "Mixer" };
			host.Core.RegisterNamedComponent(component, "Mixer");
			var changes = new BlockingCollection<QSYSNamedControlChangeArgs>();
			component.OnComponentControlEvent += (o, e) => changes.Add(e);
			var gain = new QSYSNamedControl();
			gain.AddNamedControl("Gain", 1);
			var gainChanges = new BlockingCollection<QSYSNamedControlChangeArgs>();
			gain.OnNamedControlEvent += (o, e) => gainChanges.Add(e);

			component.AddControl("mute", 1);
			var add = peer.Next("ChangeGroup.AddComponentControl");
			// Component controls go into their own group, CrestronComponentChangeGroup. AutoPoll
			// at the default 0.5 comes only after the add is answered.
			Assert.Equal("{\"Id\":\"CrestronComponentChangeGroup\",\"Component\":{\"Name\":\"Mixer\",\"Controls\":[{\"Name\":\"mute\"}]}}",
				add["params"].ToString(Newtonsoft.Json.Formatting.None));
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":" + add["id"] + ",\"result\":true}");
			var autoPoll = peer.Next("ChangeGroup.AutoPoll");
			Assert.Equal("CrestronComponentChangeGroup", (string)autoPoll["params"]["Id"]);
			Assert.Equal(0.5, (double)autoPoll["params"]["Rate"]);

			// One poll carries a component control and a named control, and each must reach its
			// own handler.
			peer.Send("{\"jsonrpc\":\"2.0\",\"method\":\"ChangeGroup.Poll\",\"params\":{\"Id\":\"CrestronComponentChangeGroup\",\"Changes\":["
				+ "{\"Component\":\"Mixer\",\"Name\":\"mute\",\"Value\":1,\"Position\":1,\"String\":\"muted\"},"
				+ "{\"Name\":\"Gain\",\"Value\":-6,\"Position\":0.5,\"String\":\"-6.0dB\"}]}}");
			var mute = Take(changes);
			// Value 1 and Position 1 give rel 100, dB 10 in tenths and dir 1.
			Assert.Equal((100, 10, "muted", 1), (mute.relValue, mute.dBValue, mute.sValue, mute.dirValue));
			Assert.Equal("-6.0dB", Take(gainChanges).sValue);
		}
	}
}
