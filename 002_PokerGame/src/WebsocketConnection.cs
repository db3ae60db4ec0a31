/*
 * Wraps a WebSocketSharp client for the poker game. ConnectSocket opens a socket one port above
 * the given base port and routes its open, message, error and close events to this class's events.
 * Incoming text is parsed as JSON whose "Response" field names a CustomMessageType, and the
 * property of that same name carries the payload passed to OnDataReceive. Outgoing objects get an
 * integer "Type" field and are queued on a task chain so sends run one after another. DumpLog,
 * when set, is a file path that both directions append to.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading.Tasks;
using WebSocketSharp;
using PokerGameServer;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PokerGame
{
	public class WebsocketConnection
    {
		private WebSocket _socket;

        /// <summary>
        /// Starts the send chain with a trivial task so the first Send has something to continue
        /// from.
        /// </summary>
        private Task _taskSending = Task.Factory.StartNew(() => { });

        /// <summary>
        /// Held while a send is chained, so two threads never chain onto the same task.
        /// </summary>
        private readonly object _sendingLock = new object();

        public delegate void OnDataTransferHandler(CustomMessageType type, JToken data);

        public event OnDataTransferHandler OnDataReceive;

        public delegate void OnDataSentHandler(object sender, ClientMsgType type, int size);

        public event OnDataSentHandler OnDataSent;

        public event Action OnDisconnect;

        public event Action OnConnectionEstablished;

		public bool ForceDisconnect
		{
			get;
			set;
		}
        public string DumpLog { get; set; }

        #region Public Members
        public string LastError { get; set; }
		public bool IsConnected
		{
            get => _socket != null && _socket.ReadyState == WebSocketState.Open;
		}

        #endregion
        #region Helpers
        protected void ConnectSocket(string ip, int basePortNumber, bool secureIfPossible)
        {
            var protocol = "ws"; // secure the connection to the server if we are not connecting to localhost
            if (secureIfPossible && ip != "localhost")
                protocol = "wss";

            // connect to the web socket in the server
            var portNumber = basePortNumber + 1;
            _socket = new WebSocket($"{protocol}://{ip}:{portNumber}");
            // Handlers are attached before Connect so the open event is not missed.
            _socket.OnOpen += Socket_Opened;
            _socket.OnMessage -= _socket_MessageReceived;
            _socket.OnMessage += _socket_MessageReceived;
            _socket.OnError += _socket_Error;
            _socket.OnClose += _socket_Closed;
            _socket.Connect();
        }

        private void Socket_Opened(object sender, EventArgs e)
        {
            OnConnectionEstablished?.Invoke();
		}

        private void _socket_Closed(object sender, EventArgs e)
        {
            OnDisconnect?.Invoke();
        }

        private void _socket_Error(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            // Only the message is kept; errors do not close the socket or raise OnDisconnect here.
            if (e.Exception != null)
            {
                LastError = e.Exception.Message;
			}
        }

        private void _socket_MessageReceived(object sender, MessageEventArgs e)
        {
            if (DumpLog != null)
            {
                // Locks on the path string itself, so receive and send logging to the same file
                // take turns.
                lock (DumpLog)
                {
                    using (StreamWriter w = new StreamWriter(DumpLog, true))
                    {
                        w.WriteLine($"received {e.Data}");
                    }
                }
            }
            try
            {
                JToken rawData  = JObject.Parse(e.Data);
                // For {"Response":"X","X":{...}}, cmd is "X" and the payload becomes the inner
                // object under "X".
                var cmd = rawData["Response"]?.ToString();
                if (string.IsNullOrWhiteSpace(cmd))
                    return;
                // Enum.Parse throws on a name the enum lacks; the catch below logs it and the
                // message is dropped.
                var type = (CustomMessageType)Enum.Parse(typeof(CustomMessageType), cmd);
                rawData = rawData[cmd];
                OnDataReceive?.Invoke(type, rawData);
            }
            catch (Exception ex)
            {
                PokerGameServer.ExceptionLog.Log($"error while processing received message {e?.Data}", ex, false);
            }
        }

        public void Send(ClientMsg msg)
        {
            Send(msg, msg.Type);
        }
		public void Send<T>(T data, ClientMsgType msgType)
		{
			// Messages are silently dropped when there is no open socket, after a forced
			// disconnect, or for null data.
			if (!IsConnected || ForceDisconnect || data == null)
			{
				return;
			}
			var d = JObject.FromObject(data);
			d["Type"] = (int)msgType;
            var strJson = d.ToString(Newtonsoft.Json.Formatting.None);
			try
			{
				if (DumpLog != null)
				{
					lock (DumpLog)
					{
						using (StreamWriter w = new StreamWriter(DumpLog, true))
						{
							w.WriteLine($"Send {msgType}");
							w.WriteLine(strJson);
						}
					}
				}
				lock (_sendingLock)
				{
					// Each send continues the previous one, so messages leave in call order; the
					// lock stops two callers from continuing the same task.
					_taskSending = _taskSending.ContinueWith((Task t) =>
					{
					    try {
					        _socket?.Send(strJson);
					        // The reported size is the string length in characters, not bytes.
					        OnDataSent?.Invoke(this, msgType, strJson.Length);
					    }
					    catch { }
					});
				}
			}
			catch (Exception e)
			{
				// log error
				PokerGameServer.ExceptionLog.Log("Error while sending message", e, false);
			}
		}
		public void Disconnect(string reason = null, bool allowReconnect = false)
		{
			// ForceDisconnect stays true unless allowReconnect is set, and it blocks later sends.
			ForceDisconnect = !allowReconnect;
			DisconnectionSocket();
		}
		private void DisconnectionSocket()
		{
			try
			{
				// Nulling the field under the lock means only one caller closes a given socket,
				// and IsConnected turns false at once.
				lock (this)
				{
					var s = _socket;
					if (s == null)
						return;
					_socket = null;
					s.Close();
				}
			}
			catch(Exception) { }
		}
        #endregion
    }
}
