// Plain stand-in for BestHTTP's WebSocket, written from how the scripts call it, over
// System.Net.WebSockets.ClientWebSocket. Every event is posted to the SynchronizationContext of
// the creating thread and reads the handler field when it runs, so a handler cleared before Close
// gets nothing more. Sends go out in the order Send was called.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);

    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);

    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);

    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;

        private ClientWebSocket client = new ClientWebSocket();
        private Channel<byte[]> outgoing = Channel.CreateUnbounded<byte[]>();
        private SynchronizationContext context;
        private volatile bool closing;

        public Uri Uri { get; private set; }

        /// <summary>
        /// The handshake request; its Response stays null unless the server answered over HTTP.
        /// </summary>
        public HTTPRequest InternalRequest { get; private set; }

        public WebSocket(Uri uri)
        {
            Uri = uri;
            InternalRequest = new HTTPRequest(uri, null);
            context = SynchronizationContext.Current ?? UnityEngine.EngineLoop.Context;
            client.Options.CollectHttpResponseDetails = true;
        }

        public void Open()
        {
            Task.Run(Run);
        }

        public void Send(byte[] data)
        {
            outgoing.Writer.TryWrite(data);
        }

        public void Close()
        {
            closing = true;
            outgoing.Writer.TryComplete();
        }

        private async Task Run()
        {
            try
            {
                await client.ConnectAsync(Uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                if (client.HttpStatusCode != 0)
                {
                    // Only the status code is kept, with its enum name as the message. BestHTTP's
                    // handshake response also holds the server's headers and body.
                    InternalRequest.Response = new HTTPResponse { StatusCode = (int)client.HttpStatusCode, Message = client.HttpStatusCode.ToString() };
                }
                Post(() => { if (OnError != null) OnError(this, e); });
                return;
            }
            Post(() => { if (OnOpen != null) OnOpen(this); });
            var sending = SendLoop();
            try
            {
                await ReceiveLoop();
            }
            catch (Exception e)
            {
                client.Abort();
                outgoing.Writer.TryComplete();
                if (!closing)
                {
                    Post(() => { if (OnError != null) OnError(this, e); });
                    return;
                }
            }
            await sending;
            var code = (UInt16)(client.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
            var description = client.CloseStatusDescription ?? "";
            Post(() => { if (OnClosed != null) OnClosed(this, code, description); });
        }

        private async Task SendLoop()
        {
            try
            {
                await foreach (var data in outgoing.Reader.ReadAllAsync())
                {
                    await client.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
                }
                if (client.State == WebSocketState.Open || client.State == WebSocketState.CloseReceived)
                {
                    await client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // The receive loop reports a broken connection.
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (true)
            {
                var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    outgoing.Writer.TryComplete();
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                var data = message.ToArray();
                message.SetLength(0);
                if (result.MessageType == WebSocketMessageType.Binary)
                {
                    Post(() => { if (OnBinary != null) OnBinary(this, data); });
                }
                else
                {
                    var text = Encoding.UTF8.GetString(data);
                    Post(() => { if (OnMessage != null) OnMessage(this, text); });
                }
            }
        }

        private void Post(Action action)
        {
            context.Post(state => action(), null);
        }
    }
}
