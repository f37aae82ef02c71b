/*
 * Keeps a TCP connection to a local simulator process and passes its JSON messages, split at zero
 * bytes, to a handler of type THandler. The constructor starts ConnectLoop, which tries loopback
 * and then each IPv4 address of the host. It sends a handshake, starts ReadLoop, and waits until
 * HandleMessage has answered the challenge and seen the authentication result. ReadLoop splits the
 * byte stream at zero bytes and hands each message to HandleMessage, which answers pings, the
 * handshake and authentication itself and forwards the rest to the handler. A lost connection
 * resets the read state and starts a new ConnectLoop, while Dispose ends both loops through the
 * shared disposed flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIBEVIO.E6.Foresight;
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.RangeAPI;
using PRIBEVIO.SDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIBEVIO.E6
{
   /// <summary>
   /// Carries either the exception that stopped a message from being handled or the value that
   /// could not be parsed; UnknownValue is null in the first case.
   /// </summary>
   class UnhandledE6MessageException : Exception
   {
      public readonly object UnknownValue;

       public UnhandledE6MessageException(Exception inner)
           : base("Unhandled message received from E6", inner)
       {
           UnknownValue = null;
       }

      public UnhandledE6MessageException(object unknownValue)
         : base("Unknown value encountered parsing message received from E6")
      {
         this.UnknownValue = unknownValue;
      }
   }
   /// <summary>
   /// The connection, handshake and read state here are shared by the connect and read loops, which
   /// coordinate through the volatile flags and connectingLock.
   /// </summary>
   abstract class BaseAPIClient<THandler> : IDisposable where THandler : IBaseAPIHandler
   {
      static readonly string HandlerType;
      static readonly string TypeFullName = typeof(THandler).FullName;
      static BaseAPIClient()
      {
         // A name containing neither marker falls to "Unknown API". The label is then left-padded
         // to 11 characters, so "RangeAPI" becomes "   RangeAPI" and "TruSim" becomes "
         // TruSim", keeping the send and receive log prefixes aligned.
         string handlerName = typeof(THandler).FullName.SafeTrim().ToUpper();
         if (handlerName.Contains("RANGEAPI"))
            HandlerType = "RangeAPI";
         else if (handlerName.Contains("TRUSIM"))
            HandlerType = "TruSim";
         else
         {
            AppBase.TryToBreak();
            HandlerType = "Unknown API";
         }
         while (HandlerType.Length < "TruSim     ".Length) HandlerType = " " + HandlerType;
      }


      /// <summary>
      /// Count of bytes in buffer not yet consumed as whole messages; ReadLoop appends after it and
      /// OnDisconnected resets it to zero.
      /// </summary>
      int totalBytesRead = 0;
      /// <summary>
      /// Bytes asked for per receive; ReadLoop keeps the buffer at least this much larger than
      /// totalBytesRead.
      /// </summary>
      const int READ_SIZE = 32768;
      /// <summary>
      /// Set only by an Authentication message; ConnectLoop polls it together with disconnected to
      /// learn how the handshake ended.
      /// </summary>
      volatile bool authenticated;
      volatile bool disconnected;
      readonly Net.Socket socket;
      readonly System.Action onConnected;
      readonly IE6ProcessManager e6ProcessManager;
      byte[] buffer = new byte[READ_SIZE];
      readonly THandler handler;
      volatile bool disposed;
      readonly Guid developerID;
      readonly string secretKey;
      readonly ushort port;

      readonly object connectingLock = new object();
      readonly object disposedLock = new object();
      protected BaseAPIClient(
         IE6ProcessManager e6ProcessManager,
         THandler handler,
         Action onConnected,
         ushort port,
         Guid developerID,
         string secretKey)
      {
         this.e6ProcessManager = e6ProcessManager;
         this.handler = handler;
         this.onConnected = onConnected;

         this.socket = new Net.Socket();
         this.buffer = new byte[READ_SIZE];
         this.developerID = developerID;
         this.secretKey = secretKey;
         this.port = port;

         Task.Run(ConnectLoop);
      }

      void OnDisconnected(string reason)
      {
         // Dropping any partial message keeps the next connection's stream from being appended to
         // bytes left over from the old one.
         totalBytesRead = 0;
         buffer.Initialize();
         authenticated = false;
         disconnected = true;
         Console.WriteLine(TypeFullName + " Disconnected - (" + reason + ")");
         // Reconnecting runs on a new task, so the read loop that called this can return and end.
         Task.Run(ConnectLoop);
      }

      void ConnectLoop()
      {
         while (!disposed)
         {
            // Without the simulator process there is nothing to connect to, so the process manager
            // is told and this loop ends for good.
            if (Process.GetProcessesByName("E6Connect").Length == 0)
            {
               this.e6ProcessManager.E6ProcessClosedExternally();
               return;
            }
            lock (connectingLock)
            {
               // A disconnect can start a second loop while one is connecting; once one has
               // connected, the other must not connect the live socket again, which drops it.
               if (authenticated && !disconnected) return;
               authenticated = false;
               // Get local IP addresses
               var connectAsEndPoints = new List<IPEndPoint>() { new IPEndPoint(IPAddress.Loopback, this.port) };
               // Loopback is tried first, then every IPv4 address the host name resolves to, all
               // on the same port.
               foreach (IPAddress addr in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
               {
                  if (addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                  connectAsEndPoints.Add(new IPEndPoint(addr, this.port));
               }
               // Try connecting to each
               foreach (var target in connectAsEndPoints)
               {
                  Console.WriteLine(string.Format("Attempting {0} connection on {1}", TypeFullName, target));
                  string error;
                  if (!socket.Connect(target, out error))
                  {
                     Console.WriteLine(TypeFullName + " connection failed: " + error);
                     continue;
                  }
                  disconnected = false;
                  Thread.Sleep(100);
                  // ReadLoop must be running for HandleMessage to see the replies that set
                  // authenticated, which the wait below depends on.
                  SendMessage("{\"Type\": \"Handshake\"}", false);
                  Task.Run(ReadLoop);
                  while (!authenticated && !disconnected) Thread.Sleep(100);
                  // A disconnect during the handshake ends this loop: the disconnect has started a
                  // fresh one.
                  if (disconnected) return;
                  Console.WriteLine(TypeFullName + " Connected");
                  // Runs on the connect-loop task while connectingLock is still held.
                  this.onConnected?.Invoke();
                  return;
               }
               // Every endpoint failed; the loop retries after 100 ms, rechecking first that the
               // process still runs.
               Thread.Sleep(100);
            }
         }
      }

      /// <summary>
      /// Returns the SHA-256 of the UTF-8 bytes as 64 uppercase hex characters, two per byte.
      /// </summary>
      string GenerateSHA256String(string inputString)
      {
         SHA256 sha256 = SHA256.Create();
         byte[] bytes = Encoding.UTF8.GetBytes(inputString);
         byte[] hash = sha256.ComputeHash(bytes);
         StringBuilder result = new StringBuilder();
         for (int i = 0; i < hash.Length; i++)
         {
            result.Append(hash[i].ToString("X2"));
         }
         return result.ToString();
      }

      /// <summary>
      /// Only the first call disposes the socket; the flag also ends ConnectLoop and ReadLoop at
      /// their next check.
      /// </summary>
      public void Dispose()
      {
         lock (disposedLock)
         {
            if (disposed) return;
            disposed = true;
         }
         socket.Dispose();
      }

      void SendMessage(string message, bool log)
      {
         if (log) Console.WriteLine("[SEND  TO  E6 - " + HandlerType + "] : " + message);
         const int nullTerminatorSize = 1;
         var encoder = new MessageEncoder(message.Length + nullTerminatorSize);
         encoder.Write(message);
         string error;
         // A failed send disposes the socket, so on a live connection the read loop reports the
         // disconnect; only a send with no connection starts a connect loop itself.
         if (!socket.Send(encoder.GetBuffer(), out error) && disconnected)
            OnDisconnected(error);
      }

      /// <summary>
      /// Serializes with Json.NET defaults and always logs the outgoing text.
      /// </summary>
      public void SendJson<T>(T obj)
      {
         string message = JsonConvert.SerializeObject(obj);
         SendMessage(message, true);
      }

      void ReadLoop()
      {
         while (!disposed)
         {
            int read;
            string error;
            // Receives up to READ_SIZE bytes after the unconsumed ones; a zero result counts as a
            // closed connection, starts a reconnect and ends this loop.
            read = socket.Receive(buffer, totalBytesRead, READ_SIZE, out error);
            if (read == 0)
            {
               OnDisconnected(error);
               return;
            }
            totalBytesRead += read;

            var baseIndex = 0;
            var index = baseIndex;
            // Each zero byte ends a message running from baseIndex up to it, read as ASCII. For
            // "AB\0CD" with 5 bytes read, "AB" is handled and baseIndex becomes 3.
            for (; index < totalBytesRead; index++)
            {
               if (buffer[index] != 0)
                  continue;
               var message = Encoding.ASCII.GetString(buffer, baseIndex, index - baseIndex);
               try
               {
                  HandleMessage(message);
               }
               catch (Exception e)
               {
                  // A message that cannot be handled is logged and skipped, so the ones after it
                  // still are.
                  Console.WriteLine(TypeFullName + " could not handle message: " + message + " - " + e);
                  AppBase.TryToBreak(e);
               }
               baseIndex = index + 1;
            }

            // Bytes after the last zero form a partial message; in the example "CD" moves to the
            // front and totalBytesRead becomes 2. If no zero was seen, baseIndex is 0 and nothing
            // moves.
            if (totalBytesRead == index && baseIndex != 0)
            {
               var leftoverSize = totalBytesRead - baseIndex;
               // Move leftover to beginning of buffer and reset total bytes read
               for (int i = 0; i < leftoverSize; i++)
                  buffer[i] = buffer[i + baseIndex];
               totalBytesRead = leftoverSize;
            }

            // Doubling whenever the next receive could overrun keeps room for a full READ_SIZE
            // read; the buffer never shrinks, so a 32768-byte buffer holding 2 leftover bytes
            // grows to 65536.
            if (totalBytesRead + READ_SIZE > buffer.Length)
            {
               var newBuffer = new byte[buffer.Length * 2];
               buffer.CopyTo(newBuffer, 0);
               buffer = newBuffer;
            }
         }
      }
      void HandleMessage(string message)
      {
         if (Config.Shared.PrintAllE6APIMessages)
            Console.WriteLine("============================" + GetType() + " message received: " + message);
         // Every message must be JSON with a Type property, or this throws to the read loop.
         var m = JObject.Parse(message);
         var type = m.Property("Type").Value.ToString();

         // Ping, Handshake, Authentication and PongResponse are answered here and never reach the
         // handler; the cases that break out fall through to it.
         switch (type)
         {
            case "Ping":
               SendMessage("{\"Type\": \"Pong\"}", false);
               return;
            case "Handshake":
            {
               // Auth
               string hash = GenerateSHA256String(m.Property("Challenge").Value.ToString() + this.secretKey);
               string challenge = "{\"Type\":\"Challenge\",\"Developer\":\"" + this.developerID.ToString("D") + "\",\"Hash\":\"" + hash + "\"}";
               SendMessage(challenge, false);
               return;
            }
            case "Authentication":
               // The value in Success decides whether ConnectLoop reports the connection as
               // established; a refused one is closed, so the read loop reports the disconnect
               // and a fresh connect loop tries again.
               authenticated = m.Property("Success").Value.ToObject<bool>();
               AssertRT.IsTrue(authenticated, "Why is our authentication to a known local process failing??");
               if (!authenticated) socket.Dispose();
               return;
            case "PongResponse":
               AssertRT.AreEqual("Success", m.Property("Result").Value.ToString());
               return;
            // Only the Ping subtype is answered here; any other SimCommand goes on to the handler.
            case "SimCommand":
               switch (m.Property("SubType").Value.ToString())
               {
                  case "Ping":
                     SendMessage("{\"Type\": \"Pong\"}", false);
                     return;
               }
               break;
            // An unknown-command warning about Handshake is dropped; every other warning is
            // forwarded to the handler.
            case "Warning":
                  switch (m.Property("Details").Value.ToString())
                  {
                     case "Unknown command.":
                     switch (m.Property("SubType").Value.ToString())
                     {
                        case "Handshake": return;
                        default:
                           AppBase.TryToBreak();
                           break;
                     }
                     break;
                  }
               break;
         }

         try
         {
            Console.WriteLine("[RECV FROM E6 - " + HandlerType + "] : " + message);
            // A ConnectionFailedException from the handler goes to the process manager; any other
            // exception reaches ReadLoop's catch and is logged there.
            handler.Handle(message);
         }
         catch (ConnectionFailedException e)
         {
            this.e6ProcessManager.ForesightConnectionFailed(e);
         }
      }
   }
}
