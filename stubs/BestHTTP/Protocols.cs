// Stand-in for BestHTTP's SignalR, Server-Sent Events, WebSocket and Socket.IO classes: names only, so src/BestHTTP's delegates and interfaces compile (no game code uses them).
namespace BestHTTP.SignalR
{
	public class Connection { }

	public class NegotiationData { }
}

namespace BestHTTP.SignalR.Hubs
{
	public class Hub { }
}

namespace BestHTTP.SignalR.Messages
{
	public class ClientMessage { }

	public class MethodCallMessage { }

	public class ResultMessage { }

	public class FailureMessage { }

	public class ProgressMessage { }
}

namespace BestHTTP.SignalR.Transports
{
	public class TransportBase { }

	public enum TransportStates { }
}

namespace BestHTTP.ServerSentEvents
{
	public class EventSource { }

	public class Message { }
}

namespace BestHTTP.WebSocket
{
	public class WebSocket { }
}

namespace BestHTTP.WebSocket.Frames
{
	public class WebSocketFrameReader { }

	public enum WebSocketFrameTypes { }
}

namespace BestHTTP.SocketIO
{
	public class Socket { }

	public class Packet { }
}
