using System;
using System.Collections.Generic;
using System.IO;
using chats;
using Google.Protobuf;

// The chat connection shared by the NetworkChat channels: sends request envelopes over the ChatClientEndpoint,
// matches answers to requests by message token, keeps the user data the server holds for the player.
// Request envelope (protobuf wire): 1 op, 2 messageToken, 3 room name, 4 private target id, 5 payload message.
// Answers are ChsOutcomingMessageDTO frames (see the chat-server stand-in).
public class NetworkChatClient
{
    public enum Operation
    {
        Enter = 1,
        Leave = 2,
        Say = 3,
        SayPrivate = 4,
        AddUserData = 5,
        RemoveUserData = 6
    }

    private readonly Dictionary<string, List<string>> m_userData = new Dictionary<string, List<string>>();
    private readonly Dictionary<ByteString, Action<ChsOutcomingMessageDTO>> m_pending = new Dictionary<ByteString, Action<ChsOutcomingMessageDTO>>();
    private ChatClientEndpoint m_endpoint;
    private long m_nextToken;

    // Frames that are not answers to a request of ours (messages, room events).
    public Action<ChsOutcomingMessageDTO> onMessage;
    public Action onLostConnection;

    public string url { get; private set; }

    public NetworkChatClient(string url)
    {
        this.url = url;
        m_endpoint = ChatClientEndpointManager.Get(url);
        m_endpoint.MessageHandler = OnFrame;
        m_endpoint.OnLostConnection = OnLost;
    }

    public bool isConnected
    {
        get { return m_endpoint != null && m_endpoint.isConnected; }
    }

    public bool isReleased
    {
        get { return m_endpoint == null; }
    }

    public void Reconnect()
    {
        if (m_endpoint != null && !m_endpoint.isConnected)
            m_endpoint.Connect();
    }

    public void Release()
    {
        if (m_endpoint == null)
            return;
        m_endpoint.MessageHandler = null;
        m_endpoint.OnLostConnection = null;
        ChatClientEndpointManager.Release(ref m_endpoint);
        m_pending.Clear();
    }

    public IEnumerable<string> GetUserData(string key)
    {
        List<string> values;
        return m_userData.TryGetValue(key, out values) ? new List<string>(values) : new List<string>();
    }

    // The server's copy arrives with every room token.
    public void SetUserData(ChsAuthorizedTokenDTO token)
    {
        m_userData.Clear();
        foreach (var collection in token.AdditionalDataCollections)
            m_userData[collection.Key] = new List<string>(collection.Values);
    }

    public void ChangeUserData(string key, string value, bool add)
    {
        List<string> values;
        if (!m_userData.TryGetValue(key, out values))
            m_userData[key] = values = new List<string>();
        values.Remove(value);
        if (add)
            values.Add(value);
        Send(add ? Operation.AddUserData : Operation.RemoveUserData, null, null, new ChsKeyValueDTO { Key = key, Value = value }, null);
    }

    public bool Send(Operation op, string room, string target, IMessage payload, Action<ChsOutcomingMessageDTO> onAnswer)
    {
        if (!isConnected)
            return false;
        ByteString messageToken = ByteString.CopyFrom(BitConverter.GetBytes(++m_nextToken));
        using (var stream = new MemoryStream())
        {
            var output = new CodedOutputStream(stream);
            output.WriteTag(1, WireFormat.WireType.Varint);
            output.WriteInt32((int)op);
            output.WriteTag(2, WireFormat.WireType.LengthDelimited);
            output.WriteBytes(messageToken);
            if (!string.IsNullOrEmpty(room))
            {
                output.WriteTag(3, WireFormat.WireType.LengthDelimited);
                output.WriteString(room);
            }
            if (!string.IsNullOrEmpty(target))
            {
                output.WriteTag(4, WireFormat.WireType.LengthDelimited);
                output.WriteString(target);
            }
            if (payload != null)
            {
                output.WriteTag(5, WireFormat.WireType.LengthDelimited);
                output.WriteBytes(payload.ToByteString());
            }
            output.Flush();
            if (onAnswer != null)
                m_pending[messageToken] = onAnswer;
            m_endpoint.Send(stream.ToArray());
        }
        return true;
    }

    private void OnFrame(byte[] data)
    {
        ChsOutcomingMessageDTO message;
        try
        {
            message = ChsOutcomingMessageDTO.Parser.ParseFrom(data);
        }
        catch (InvalidProtocolBufferException e)
        {
            GameLog.Print(AlertLevel.Warning, "System", "Chat: bad frame: " + e.Message);
            return;
        }
        Action<ChsOutcomingMessageDTO> onAnswer;
        bool isAnswer = message.Type == ChsOutcomingMessageTypes.Ack || message.Type == ChsOutcomingMessageTypes.Error;
        if (!message.MessageToken.IsEmpty && m_pending.TryGetValue(message.MessageToken, out onAnswer))
        {
            m_pending.Remove(message.MessageToken);
            onAnswer(message);
        }
        else if (message.Type == ChsOutcomingMessageTypes.Error)
        {
            GameLog.Print(AlertLevel.Warning, "System", "Chat error: " + ChsErrorInfoDTO.Parser.ParseFrom(message.Content));
        }
        if (!isAnswer && onMessage != null)
            onMessage(message);
    }

    private void OnLost()
    {
        m_pending.Clear();
        if (onLostConnection != null)
            onLostConnection();
    }
}
