using QSYSControlV4_2;
using Xunit;
using static QSYSControlV4_2.Tests.HostCore;

namespace QSYSControlV4_2.Tests
{
	public class CoreTests
	{
		[Fact]
		public void Job1_ConnectsReportsLossAndRetries()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			Assert.Equal(1, Take(host.Connection));
			peer.CloseClient();
			Assert.Equal(0, Take(host.Connection));
			Assert.Equal(1, Take(host.Connection, 15000));
		}

		[Fact]
		public void Job2_EngineStatusInitializesOnlyWhenActive()
		{
			using var peer = new LoopbackPeer();
			using var host = new HostCore(1);
			Assert.Equal(1, Take(host.Connection));
			peer.SendEngineStatus("Active");
			var status = Take(host.Status);
			Assert.Equal(("Core 110f", "Active", "Room", "abc", (ushort)0, (ushort)1),
				(status.Platform, status.State, status.DesignName, status.DesignCode, status.IsRedundant, status.IsEmulator));
			Assert.Equal(1, Take(host.Init));

			peer.Send("{\"jsonrpc\":\"2.0\",\"id\":99,\"result\":{\"Platform\":\"Core 110f\",\"State\":\"Standby\",\"DesignName\":\"Room\",\"DesignCode\":\"abc\",\"IsRedundant\":false,\"IsEmulator\":true}}");
			Assert.Equal("Standby", Take(host.Status).State);
			Assert.Equal(0, Take(host.Init));
		}
	}
}
