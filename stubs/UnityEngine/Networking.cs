// Stand-in of Unity (UnityEngine.Networking): a network client whose Connect opens a real TCP
// connection; its Connect message is delivered to the registered handler during a frame.
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class MsgType
    {
        public const short Connect = 32;
    }

    public class NetworkMessage
    {
        public short msgType;

        /// <summary>
        /// Returns a new, default TMsg and reads nothing in this stub, unlike Unity, which
        /// deserializes the message's payload.
        /// </summary>
        public TMsg ReadMessage<TMsg>() where TMsg : new() { return new TMsg(); }
    }

    public class NetworkClient
    {
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        TcpClient connection;

        public void RegisterHandler(short msgId, NetworkMessageDelegate handler) { handlers[msgId] = handler; }

        public void Connect(string serverIp, int serverPort)
        {
            try
            {
                connection = new TcpClient();
                connection.Connect(serverIp, serverPort);
                Deliver(MsgType.Connect);
            }
            catch (SocketException) { }
        }

        public void Disconnect() { connection?.Close(); }

        internal void Deliver(short msgType)
        {
            Engine.messages.Enqueue(() =>
            {
                if (handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) handler(new NetworkMessage { msgType = msgType });
            });
        }
    }

    public static class ClientScene
    {
        public static NetworkClient ConnectLocalServer()
        {
            NetworkClient client = new NetworkClient();
            client.Deliver(MsgType.Connect);
            return client;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class ErrorMessage
    {
        public int errorCode;
    }
}

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch { }
}
