using Google.Protobuf;

// One chat channel's room session: the room it should be in, whether it is in it, and the shared connection.
public class NetworkChatNode
{
    public NetworkChat.ChannelType channel { get; private set; }
    public NetworkChatClient client { get; internal set; }

    // The room the channel should be in ("" = none) and the one it is in.
    public string wantedRoom { get; internal set; }
    public string roomName { get; internal set; }
    public bool isConnected { get; internal set; }

    internal ByteString token;
    internal bool isBusy;
    internal float retryTime;

    public NetworkChatNode(NetworkChat.ChannelType channel)
    {
        this.channel = channel;
        wantedRoom = "";
        roomName = "";
    }

    internal void Reset()
    {
        isConnected = false;
        isBusy = false;
        roomName = "";
        token = null;
    }
}
