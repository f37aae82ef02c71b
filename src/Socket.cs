/*
 * Wraps a TCP stream socket so that callers get failures as messages rather than exceptions.
 * Connect creates the underlying socket lazily and reports success at once if it is already
 * connected. Receive and Send return zero or false with a reason, and drop the socket on failure,
 * so the next Connect builds a fresh one.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace PRIBEVIO.E6.Net
{
	public class Socket
	{
		private System.Net.Sockets.Socket wrapped;
		public Socket()
		{
		}

		public int Receive(byte[] buffer, int offset, int maxRead, out string disconnectedMessage)
		{
			try
			{
				int result = wrapped.Receive(buffer, offset, maxRead, SocketFlags.None);
				// Zero bytes from Receive means the peer closed the connection, so the socket is
				// disposed as after any other failure.
				disconnectedMessage = result > 0 ? "" : "Graceful shutdown from e6.";
				if (result == 0) Dispose();
				return result;
			}
			catch (Exception e)
			{
				disconnectedMessage = e.Message;
				wrapped?.Dispose();
				wrapped = null;
				return 0;
			}
		}

		public bool Send(byte[] buffer, out string disconnectedMessage)
		{
			try
			{
				int consumed = 0;
				// Socket.Send may accept fewer bytes than offered, so the loop resends the
				// remainder; for example, 100 bytes sent as 60 then 40 ends with consumed at 100.
				while (consumed < buffer.Length)
				{
                    int sent = wrapped.Send(buffer, offset: consumed, size: buffer.Length - consumed, socketFlags: SocketFlags.None);
                    if (sent == 0)
                    {
						disconnectedMessage = "Graceful shutdown from e6.";
                        return false;
                    }

					consumed += sent;
				}

				disconnectedMessage = "";
				return true;
			}
			catch (Exception e)
			{
				disconnectedMessage = e.Message;
				wrapped?.Dispose();
				wrapped = null;
				return false;
			}
		}

		public bool Connect(EndPoint endPoint, out string failMessage)
		{
			if (wrapped == null)
				wrapped = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			else if (wrapped.Connected)
			{
				failMessage = "";
				return true;
			}

			try
			{
				wrapped.Connect(endPoint);
			}
			catch (Exception e)
			{
				failMessage = e.Message;
				wrapped?.Dispose();
				wrapped = null;
				return false;
			}

			failMessage = "";
			return true;
		}

		public void Dispose()
		{
			wrapped?.Dispose();
			wrapped = null;
		}
	}
}
