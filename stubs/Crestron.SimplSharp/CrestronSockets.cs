// Stand-in for the control processor's SDK (namespace Crestron.SimplSharp.CrestronSockets): a TCP
// client on a real socket. Callbacks and events come on background threads, as on the processor.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
	/// <summary>
	/// Only three of the SDK's statuses; the SDK also has others, such as
	/// SOCKET_STATUS_BROKEN_LOCALLY, which this stub never reports.
	/// </summary>
	public enum SocketStatus
	{
		SOCKET_STATUS_CONNECTED = 2,
		SOCKET_STATUS_CONNECT_FAILED = 3,
		SOCKET_STATUS_BROKEN_REMOTELY = 4
	}

	public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);
	public delegate void TCPClientConnectCallback(TCPClient myTCPClient);
	public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);

	public class TCPClient : IDisposable
	{
		private readonly string address;
		private readonly int port;
		private Socket socket;
		private bool connecting, disposed;
		private SocketStatus status;

		public byte[] IncomingDataBuffer;
		public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

		public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
		{
			address = addressToConnectTo;
			port = portNumber;
			IncomingDataBuffer = new byte[bufferSize];
		}

		public SocketStatus ClientStatus
		{
			get { return status; }
			private set
			{
				if (status == value || disposed)
					return;
				status = value;
				SocketStatusChange?.Invoke(this, value);
			}
		}

		/// <summary>Does nothing while connected or connecting; the callback comes whether it connected or not.</summary>
		public void ConnectToServerAsync(TCPClientConnectCallback callback)
		{
			lock (this)
			{
				if (connecting || disposed || status == SocketStatus.SOCKET_STATUS_CONNECTED)
					return;
				connecting = true;
			}
			Task.Run(async () =>
			{
				var s = new Socket(SocketType.Stream, ProtocolType.Tcp);
				try
				{
					await s.ConnectAsync(address, port);
					socket = s;
					ClientStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
				}
				catch (Exception)
				{
					s.Dispose();
					ClientStatus = SocketStatus.SOCKET_STATUS_CONNECT_FAILED;
				}
				connecting = false;
				if (!disposed)
					callback(this);
			});
		}

		/// <summary>One read into IncomingDataBuffer; a closed or failed connection gives 0 bytes.</summary>
		public void ReceiveDataAsync(TCPClientReceiveCallback callback)
		{
			Socket s = socket;
			Task.Run(async () =>
			{
				int count = 0;
				try { count = await s.ReceiveAsync(IncomingDataBuffer, SocketFlags.None); }
				catch (Exception) { }
				if (count == 0)
				{
					s.Dispose();
					ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY;
				}
				if (!disposed)
					callback(this, count);
			});
		}

		/// <summary>
		/// Returns nothing and drops send errors, where the SDK's SendData returns a
		/// SocketErrorCodes result.
		/// </summary>
		public void SendData(byte[] dataToSend, int lengthToSend)
		{
			try { socket.Send(dataToSend, 0, lengthToSend, SocketFlags.None); }
			catch (Exception) { }
		}

		public void Dispose()
		{
			disposed = true;
			socket?.Dispose();
		}
	}
}
