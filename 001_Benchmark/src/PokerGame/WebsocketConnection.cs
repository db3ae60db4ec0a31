/*
 * Wraps a WebSocketSharp client that exchanges JSON messages with the game server. ConnectSocket
 * opens the socket and wires its events. Incoming messages are optionally appended to a dump file,
 * split into a CustomMessageType and a payload, and raised through OnDataReceive. Send turns an
 * object into JSON tagged with its ClientMsgType and queues it on a task chain, so messages go out
 * one at a time in call order. Disconnect closes the socket and, unless reconnection is allowed,
 * sets ForceDisconnect so later sends are dropped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PokerGameServer;
using System;
using System.IO;
using System.Threading.Tasks;
using WebSocketSharp;

namespace PokerGame
{
    public class WebsocketConnection
    {
        private WebSocket _socket;
        public delegate void OnDataTransferHandler(CustomMessageType type, JToken data);
        public event OnDataTransferHandler OnDataReceive;

        public delegate void OnDataSentHandler(object sender, ClientMsgType type, int size);
        public event OnDataSentHandler OnDataSent;

        public event Action OnDisconnect;
        public event Action OnConnectionEstablished;

        /// <summary>
        /// While true, Send discards every message; Disconnect sets it unless allowReconnect is
        /// passed.
        /// </summary>
        public bool ForceDisconnect { get; set; } = false;

        /// <summary>
        /// Path of an optional text file; when non-null, each received message and each accepted
        /// send is appended to it.
        /// </summary>
        public string DumpLog { get; set; }

        public string LastError { get; set; }

        public bool IsConnected => _socket != null && _socket.ReadyState == WebSocketState.Open;

        /// <summary>
        /// The scheme is wss only when secure is requested and the host is not localhost; the
        /// socket uses the port one above the base, so a base of 8000 connects to 8001.
        /// </summary>
        protected void ConnectSocket(string ip, int basePortNumber, bool secureIfPossible)
        {
            string protocol;
            if (secureIfPossible && ip != "localhost")
                protocol = "wss";
            else
                protocol = "ws";

            int websocketPortNumber = basePortNumber + 1;

            _socket = new WebSocket($"{protocol}://{ip}:{websocketPortNumber}");

            _socket.OnOpen += Socket_Opened;
            // Removing before adding keeps the message handler attached only once.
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
        /// <summary>
        /// Keeps only the latest exception message; an error without an exception leaves LastError
        /// unchanged.
        /// </summary>
        private void _socket_Error(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            if (e.Exception != null)
                LastError = e.Exception.Message;
        }

        private void _socket_MessageReceived(object sender, MessageEventArgs e)
        {
            if (DumpLog != null)
            {
                lock (DumpLog)
                {
                    using (StreamWriter sw = new StreamWriter(DumpLog, true))
                    {
                        sw.WriteLine($"received {e.Data}");
                    }
                }
            }

            try
            {
                // Expected shape: a Response property naming a CustomMessageType member, plus a
                // property of that same name holding the payload; {"Response":"X","X":{...}}
                // yields type X and data {...}.
                JToken messageJson = JObject.Parse(e.Data);

                var jsonToken = messageJson["Response"];
                var responseType = jsonToken?.ToString();

                // A message with no Response value is dropped without logging.
                if (string.IsNullOrWhiteSpace(responseType))
                    return;

                // Enum.Parse throws for a name that is not a member; that and any JSON parse error
                // are logged by the catch, and the message is discarded.
                var type = (CustomMessageType)Enum.Parse(typeof(CustomMessageType), responseType);
                messageJson = messageJson[responseType];

                OnDataReceive?.Invoke(type, messageJson);
            }
            catch (Exception ex)
            {
                ExceptionLog.Log($"error while processing received message {e?.Data}", ex);
            }
        }

        public void Send(ClientMsg msg)
        {
            this.Send(msg, msg.Type);
        }

        public void Send<T>(T data, ClientMsgType msgType)
        {
            // Dropped silently, with nothing recorded, when the socket is not open, sending is
            // forced off or data is null.
            if (!IsConnected || ForceDisconnect || data == null)
                return;

            JObject messageJson = JObject.FromObject(data);
            // The type is stored as the enum's integer value and overwrites any Type property the
            // data already serialized.
            messageJson["Type"] = (int)msgType;
            var strJson = messageJson.ToString(Newtonsoft.Json.Formatting.None);
            try
            {
                if (DumpLog != null)
                {
                    lock (DumpLog)
                    {
                        using (StreamWriter sw = new StreamWriter(DumpLog, true))
                        {
                            sw.WriteLine($"Send {msgType}");
                            sw.WriteLine(strJson);
                        }
                    }
                }

                lock (_sendingLock)
                {
                    // Each send is appended to the previous one's task, so messages leave in the
                    // order Send was called and never overlap. ContinueWith runs even if the
                    // earlier task failed, and errors inside are swallowed so the chain keeps
                    // going.
                    _taskSending = _taskSending.ContinueWith(t =>
                    {
                        try
                        {
                            _socket?.Send(strJson);
                            // The size reported is the JSON string's character count.
                            OnDataSent?.Invoke(this, msgType, strJson.Length);
                        }
                        catch
                        {
                        }
                    });
                }
            }
            catch (Exception e)
            {
                ExceptionLog.Log("Error while sending message", e);
            }
        }

        /// <summary>
        /// Starting point of the send chain; it completes almost at once, so the first send can run
        /// right away.
        /// </summary>
        private Task _taskSending = Task.Factory.StartNew(() => { });

        /// <summary>
        /// Held while a send is chained, so two threads never chain onto the same task.
        /// </summary>
        private readonly object _sendingLock = new object();

        public void Disconnect(string reason = null, bool allowReconnect = false)
        {
            // Without allowReconnect, every later Send call is discarded.
            ForceDisconnect = allowReconnect == false;

            DisconnectionSocket();
        }

        private void DisconnectionSocket()
        {
            try
            {
                // Clearing the field before Close makes IsConnected false and lets a second caller
                // find null and return; errors from Close are ignored.
                lock (this)
                {
                    var socket = _socket;
                    if (socket == null)
                        return;
                    _socket = null;
                    socket.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
