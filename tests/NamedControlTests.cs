/*
 * xUnit tests for QSYSNamedControl against a LoopbackPeer. They check which JSON-RPC requests the
 * setters, polling, list selection and snapshots send. They also check how ChangeGroup.Poll pushes
 * and Control.Set replies become QSYSNamedControlChangeArgs. Most tests start from Initialized,
 * since a setter sends nothing before the core is initialized. Control builds a control on core 1
 * with its events queued.
 */
using System.Collections.Concurrent;
using System.Threading;
using QSYSControlV4_2;
using Xunit;
using static QSYSControlV4_2.Tests.HostCore;

namespace QSYSControlV4_2.Tests
{
	public class NamedControlTests
	{
		static QSYSNamedControl Control(string name, BlockingCollection<QSYSNamedControlChangeArgs> changes)
		{
			var control = new QSYSNamedControl();
			// The handler is attached before AddNamedControl so no early event is lost.
			control.OnNamedControlEvent += (o, e) => changes.Add(e);
			control.AddNamedControl(name, 1);
			return control;
		}

		[Fact]
		public void ChangeGroupAndPollRate()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			var gain = Control("Gain", new BlockingCollection<QSYSNamedControlChangeArgs>());

			// _Poll 1 joins the control to CrestronChangeGroup. AutoPoll at the default 0.5
			// follows only once the add is answered.
			gain._Poll = 1;
			Assert.Equal("{\"Id\":\"CrestronChangeGroup\",\"Controls\":[\"Gain\"]}", peer.NextParams("ChangeGroup.AddControl"));
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":2001,\"result\":true}");
			Assert.Equal("{\"Id\":\"CrestronChangeGroup\",\"Rate\":0.5}", peer.NextParams("ChangeGroup.AutoPoll"));
			// _Poll 0 takes the control back out of the group.
			gain._Poll = 0;
			Assert.Equal("{\"Id\":\"CrestronChangeGroup\",\"Controls\":[\"Gain\"]}", peer.NextParams("ChangeGroup.Remove"));

			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":101,\"result\":true}");
			// The test waits until the core has created its change-group timer. Only then does the
			// new rate go out: _pollRate 25 gives a Rate of 2.5.
			Assert.True(SpinWait.SpinUntil(() => host.Core.flagChangeGroupTimerCreated, 5000));
			host.Core._pollRate = 25;
			Assert.Equal(2.5, (double)peer.Next("ChangeGroup.AutoPoll")["params"]["Rate"]);
		}

		[Fact]
		public void FeedbackFromPollAndFromSetReply()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			var changes = new BlockingCollection<QSYSNamedControlChangeArgs>();
			Control("Gain", changes);

			peer.Send("{\"jsonrpc\":\"2.0\",\"method\":\"ChangeGroup.Poll\",\"params\":{\"Id\":\"CrestronChangeGroup\",\"Changes\":["
				+ "{\"Name\":\"Gain\",\"Value\":-12.5,\"Position\":0.73,\"String\":\"-12.5dB\"}]}}");
			var e = Take(changes);
			// Value -12.5 gives dB -125 in tenths and dir -12, the fraction cut toward zero.
			// Position 0.73 becomes rel 73.
			Assert.Equal((73, -125, "-12.5dB", -12), (e.relValue, e.dBValue, e.sValue, e.dirValue));

			// A Control.Set reply is applied whether its result is an array, as here, or a single
			// object, as next (0.5 gives 5 tenths).
			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":1001,\"result\":[{\"Name\":\"Gain\",\"Value\":6,\"Position\":0.9,\"String\":\"6.0dB\"}]}");
			e = Take(changes);
			Assert.Equal((90, 60, "6.0dB", 6), (e.relValue, e.dBValue, e.sValue, e.dirValue));

			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":1001,\"result\":{\"Name\":\"Gain\",\"Value\":0.5,\"Position\":0.1,\"String\":\"0.5dB\"}}");
			Assert.Equal(5, Take(changes).dBValue);

			// A poll split over two reads, for a value whose tenths are beyond a short.
			Control("Frequency", changes);
			string poll = "{\"jsonrpc\":\"2.0\",\"method\":\"ChangeGroup.Poll\",\"params\":{\"Id\":\"CrestronChangeGroup\",\"Changes\":["
				+ "{\"Name\":\"Frequency\",\"Value\":5000,\"Position\":0.25,\"String\":\"5.00kHz\"}]}}";
			// The first 60 characters go out without a NUL, and after a pause the rest follows.
			// The library must hold the partial message until its end arrives.
			peer.Send(poll.Substring(0, 60), "");
			Thread.Sleep(200);
			peer.Send(poll.Substring(60));
			e = Take(changes);
			// 5000 would be 50000 tenths, so dB is clamped to 32767, while dir keeps 5000.
			Assert.Equal((25, 32767, "5.00kHz", 5000), (e.relValue, e.dBValue, e.sValue, e.dirValue));
		}

		[Fact]
		public void SettersSendTheirForms()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			Assert.Equal(1, Take(host.Connection));
			var gain = Control("Gain", new BlockingCollection<QSYSNamedControlChangeArgs>());
			gain._dbValue = -50;                                    // not initialized yet: nothing is sent
			peer.SendEngineStatus("Active");
			host.WaitInitialized();

			gain._dbValue = -125;
			// -125 tenths goes out as Value -12.5.
			Assert.Equal("{\"Name\":\"Gain\",\"Value\":-12.5}", peer.NextParams("Control.Set"));
			gain.RampTime = 250;
			gain._RelValueRamp = 40;
			// RampTime 250 gives Ramp 2.5 seconds, and rel 40 gives Position 0.4.
			Assert.Equal("{\"Name\":\"Gain\",\"Position\":0.4,\"Ramp\":2.5}", peer.NextParams("Control.Set"));
			gain._RelValue = 101;                                   // above 100: nothing is sent
			gain._StringValue = "loud";
			// The string request comes next because the rejected 101 sent nothing.
			Assert.Equal("{\"Name\":\"Gain\",\"Value\":\"loud\"}", peer.NextParams("Control.Set"));
			gain._dirValue = 3;
			// dir 3 goes out as Value 3.0, and TriggerBtn as Position 1.0.
			Assert.Equal("{\"Name\":\"Gain\",\"Value\":3.0}", peer.NextParams("Control.Set"));
			gain.TriggerBtn();
			Assert.Equal("{\"Name\":\"Gain\",\"Position\":1.0}", peer.NextParams("Control.Set"));
		}

		[Fact]
		public void ListChoicesAndSelection()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			var items = new BlockingCollection<QSYSNamedControlChangeArgs>();
			var counts = new BlockingCollection<ushort>();
			var selected = new BlockingCollection<string>();
			var list = new QSYSNamedControl();
			list.delItemCount = n => counts.Add(n);
			list.delItemSelected = s => selected.Add(s.ToString());
			list.OnNamedControlEvent += (o, e) => items.Add(e);
			list.AddListNamedControl("Preset", 1, 3);

			// Choices are JSON strings holding Text and Color. Events come in this order: the
			// selected String "Night", then the count 2, then one item event for each choice in
			// order.
			peer.Send("{\"jsonrpc\":\"2.0\",\"method\":\"ChangeGroup.Poll\",\"params\":{\"Id\":\"CrestronChangeGroup\",\"Changes\":[{\"Name\":\"Preset\","
				+ "\"Value\":0,\"Position\":0,\"String\":\"Night\",\"Choices\":[\"{\\\"Text\\\":\\\"Day\\\",\\\"Color\\\":\\\"green\\\"}\",\"{\\\"Text\\\":\\\"Night\\\",\\\"Color\\\":\\\"Purple\\\"}\"]}]}}");
			Assert.Equal("Night", Take(selected));
			Assert.Equal(2, Take(counts));
			var day = Take(items);
			// Items are numbered from 1. Color "green" gives #00FF00, while "Purple" comes out as
			// #000000.
			Assert.Equal((1, "Day", "<FONT size=\"3\" color=\"#00FF00\">Day</FONT>"), (day.lIndex, day.lsValue, day.lfsValue));
			Assert.Equal("<FONT size=\"3\" color=\"#000000\">Night</FONT>", Take(items).lfsValue);

			// The list must be filled before ListItemSelect can find an item.
			Assert.True(SpinWait.SpinUntil(() => list.myList.Count == 2, 5000));
			list.ListItemSelect(0);                                 // 0 and past the end send nothing
			list.ListItemSelect(3);
			// Selection counts from 1, so 2 sends the text of the second choice, "Night".
			list.ListItemSelect(2);
			Assert.Equal("{\"Name\":\"Preset\",\"Value\":\"Night\"}", peer.NextParams("Control.Set"));
		}

		[Fact]
		public void SnapshotSaveAndLoad()
		{
			using var peer = new LoopbackPeer();
			using var host = Initialized(peer, 1);
			var scenes = Control("Scenes", new BlockingCollection<QSYSNamedControlChangeArgs>());
			scenes.RampTime = 250;

			scenes.SnapShotSave(2);
			Assert.Equal("{\"Name\":\"Scenes\",\"Bank\":2}", peer.NextParams("Snapshot.Save"));
			scenes.SnapShotLoad(3);
			// The same RampTime 250 gives Ramp 2 here, where Control.Set sent 2.5.
			Assert.Equal("{\"Name\":\"Scenes\",\"Bank\":3,\"Ramp\":2}", peer.NextParams("Snapshot.Load"));
		}
	}
}
