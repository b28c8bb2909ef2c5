using System;
using System.Collections.Generic;
using System.Text;
using chats;
using GameOverlay;
using Google.Protobuf;
using UnityEngine;

// The game's chat: three channels over one chat-server connection (WebConfigManager.ChatServerUrl).
// Main is the global room "main" (SetMainState), Room the multiplayer room (ChangeRoom), Private the player's inbox
// "private/<playerId>" that private messages (Say with a target) are delivered to. Every frame the channels enter
// or leave their rooms as wanted; the connection is made when a handler registers and re-made on demand.
public static class NetworkChat
{
    public enum ChannelType
    {
        Main,
        Room,
        Private
    }

    public enum MessageContext
    {
        Unknown
    }

    public delegate void ChatMessageHandler(Message message);

    public class Message
    {
        public PlayerId authorId = PlayerId.Invalid;
        public string author = "";
        public bool isSelf;
        public string target = "";
        public PlayerId targetId = PlayerId.Invalid;
        public Color colorTag = Color.clear;
        public string message = "";
        public MessageContext context;

        public static Message SystemMessage(string text, MessageContext context)
        {
            return new Message { message = text ?? "", context = context };
        }
    }

    public const string MAIN_ROOM = "main";
    public const string PRIVATE_ROOM_PREFIX = "private/";
    private const string AUTHORITY = "STEAM";
    private const float RETRY_SECONDS = 5f;

    private static readonly NetworkChatNode[] m_nodes =
    {
        new NetworkChatNode(ChannelType.Main),
        new NetworkChatNode(ChannelType.Room),
        new NetworkChatNode(ChannelType.Private)
    };
    private static readonly Dictionary<ChannelType, ChatMessageHandler> m_handlers = new Dictionary<ChannelType, ChatMessageHandler>();
    private static readonly Dictionary<ChannelType, Action<NetworkChatNode>> m_connectedHandlers = new Dictionary<ChannelType, Action<NetworkChatNode>>();
    private static NetworkChatClient m_client;
    private static bool m_mainState = true;
    private static string m_room = "";
    private static float m_reconnectTime;

    public static NetworkChatNode GetNode(ChannelType channel)
    {
        return m_nodes[(int)channel];
    }

    #region Handlers

    public static void RegisterHandler(ChannelType channel, ChatMessageHandler handler)
    {
        ChatMessageHandler current;
        m_handlers.TryGetValue(channel, out current);
        m_handlers[channel] = current + handler;
        Start();
    }

    public static void UnregisterHandler(ChannelType channel, ChatMessageHandler handler)
    {
        ChatMessageHandler current;
        if (m_handlers.TryGetValue(channel, out current))
            m_handlers[channel] = current - handler;
        foreach (var h in m_handlers.Values)
            if (h != null)
                return;
        Stop();
    }

    // Called each time the channel enters its room (with the user data the server keeps).
    public static void RegisterConnectedHandler(ChannelType channel, Action<NetworkChatNode> handler)
    {
        Action<NetworkChatNode> current;
        m_connectedHandlers.TryGetValue(channel, out current);
        m_connectedHandlers[channel] = current + handler;
        if (GetNode(channel).isConnected && handler != null)
            handler(GetNode(channel));
    }

    public static void RecvMessage(ChannelType channel, Message message)
    {
        ChatMessageHandler handler;
        if (m_handlers.TryGetValue(channel, out handler) && handler != null)
            handler(message);
    }

    #endregion

    #region Rooms and user data

    public static void SetMainState(bool active)
    {
        m_mainState = active;
    }

    public static void ChangeRoom(string roomName)
    {
        m_room = roomName ?? "";
    }

    public static void AddUserData(string key, string value)
    {
        if (m_client != null)
            m_client.ChangeUserData(key, value, true);
    }

    public static void RemoveUserData(string key, string value)
    {
        if (m_client != null)
            m_client.ChangeUserData(key, value, false);
    }

    #endregion

    #region Say

    public static void Say(ChannelType channel, string text)
    {
        NetworkChatNode node = GetNode(channel);
        if (!node.isConnected || string.IsNullOrEmpty(text))
        {
            GameLog.Print(AlertLevel.Warning, "System", "Chat: " + channel + " is not connected, message dropped");
            return;
        }
        m_client.Send(NetworkChatClient.Operation.Say, node.roomName, null, Content(text), null);
    }

    // A private message; the answer (ACK, or ERROR e.g. no receivers) goes to onAnswer. On ACK the player's own line
    // is shown in the channel.
    public static void Say(ChannelType channel, string text, PlayerId target, string targetNick, Action<ChsOutcomingMessageDTO> onAnswer)
    {
        if (m_client == null || !m_client.isConnected || string.IsNullOrEmpty(text))
        {
            GameLog.Print(AlertLevel.Warning, "System", "Chat: not connected, private message dropped");
            return;
        }
        m_client.Send(NetworkChatClient.Operation.SayPrivate, null, target.ToString(), Content(text), answer =>
        {
            if (answer.Type == ChsOutcomingMessageTypes.Ack)
            {
                RecvMessage(channel, new Message
                {
                    authorId = Overlay.playerId,
                    author = MyName(),
                    isSelf = true,
                    target = targetNick ?? "",
                    targetId = target,
                    message = text
                });
            }
            if (onAnswer != null)
                onAnswer(answer);
        });
    }

    private static ChsContentItemDTO Content(string text)
    {
        return new ChsContentItemDTO
        {
            Author = ByteString.CopyFromUtf8(Overlay.playerId.ToString()),
            AuthorName = MyName(),
            RawContent = ByteString.CopyFromUtf8(text),
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
    }

    private static string MyName()
    {
        IPlayer player = Overlay.instance != null ? Overlay.instance.player : null;
        return player != null ? player.nickName ?? "" : "";
    }

    #endregion

    #region Connection

    private static void Start()
    {
        TimeController.onUpdate -= Tick;
        TimeController.onUpdate += Tick;
        if (m_client == null || m_client.isReleased)
        {
            m_client = new NetworkChatClient(WebConfigManager.ChatServerUrl);
            m_client.onMessage = OnMessage;
            m_client.onLostConnection = OnLostConnection;
        }
    }

    private static void Stop()
    {
        if (m_client != null)
            m_client.Release();
        m_client = null;
        m_reconnectTime = 0f;
        foreach (var node in m_nodes)
        {
            node.Reset();
            node.retryTime = 0f;
        }
    }

    private static string WantedRoom(ChannelType channel)
    {
        switch (channel)
        {
            case ChannelType.Main:
                return m_mainState ? MAIN_ROOM : "";
            case ChannelType.Room:
                return m_room;
            default:
                return Overlay.IsReady() && Overlay.instance.player != null ? PRIVATE_ROOM_PREFIX + Overlay.playerId : "";
        }
    }

    private static void Tick()
    {
        if (m_client == null)
            return;
        if (!m_client.isConnected)
        {
            if (Time.unscaledTime > m_reconnectTime)
            {
                m_reconnectTime = Time.unscaledTime + RETRY_SECONDS;
                m_client.Reconnect();
            }
            return;
        }
        // The inbox goes first: its connected handler reads the user data (the ignore list) that the rooms' history
        // lines are shown through.
        NetworkChatNode inbox = GetNode(ChannelType.Private);
        foreach (var node in m_nodes)
        {
            node.client = m_client;
            node.wantedRoom = WantedRoom(node.channel);
            if (node.isBusy || node.roomName == node.wantedRoom || Time.unscaledTime < node.retryTime)
                continue;
            if (node != inbox && !node.isConnected && !inbox.isConnected && !string.IsNullOrEmpty(WantedRoom(ChannelType.Private)))
                continue;
            if (node.isConnected)
                Leave(node);
            else if (!string.IsNullOrEmpty(node.wantedRoom))
                Enter(node);
            else
                node.roomName = "";
        }
    }

    private static void Enter(NetworkChatNode node)
    {
        string token = GameSync.token;
        if (string.IsNullOrEmpty(token))
            return;
        string room = node.wantedRoom;
        var request = new ChsCreateRoomInfoDTO
        {
            Credentials = new RtuAuthenticationCredentialsDTO { Token = token, Authority = AUTHORITY, UserId = Overlay.playerId.ToString(), UserName = MyName() },
            Name = room
        };
        node.isBusy = m_client.Send(NetworkChatClient.Operation.Enter, room, null, request, answer => OnEntered(node, room, answer));
    }

    private static void OnEntered(NetworkChatNode node, string room, ChsOutcomingMessageDTO answer)
    {
        node.isBusy = false;
        if (answer.Type != ChsOutcomingMessageTypes.Ack)
        {
            GameLog.Print(AlertLevel.Warning, "System", "Chat: cannot enter " + room + ": " + ChsErrorInfoDTO.Parser.ParseFrom(answer.Content));
            node.retryTime = Time.unscaledTime + RETRY_SECONDS;
            return;
        }
        ChsEnterRoomInfoDTO info = ChsEnterRoomInfoDTO.Parser.ParseFrom(answer.Content);
        node.token = answer.Token;
        node.roomName = room;
        node.isConnected = true;
        if (info.Token != null)
            m_client.SetUserData(info.Token);

        foreach (var item in info.Content)
        {
            Message message = ToMessage(item.Type, item.Content);
            if (message != null)
                RecvMessage(node.channel, message);
        }
        Action<NetworkChatNode> connected;
        if (m_connectedHandlers.TryGetValue(node.channel, out connected) && connected != null)
            connected(node);
    }

    private static void Leave(NetworkChatNode node)
    {
        string room = node.roomName;
        node.isConnected = false;
        node.token = null;
        node.isBusy = m_client.Send(NetworkChatClient.Operation.Leave, room, null, null, answer =>
        {
            node.isBusy = false;
            node.roomName = "";
        });
    }

    private static void OnLostConnection()
    {
        foreach (var node in m_nodes)
            node.Reset();
    }

    private static void OnMessage(ChsOutcomingMessageDTO frame)
    {
        NetworkChatNode node = Array.Find(m_nodes, n => n.isConnected && n.token != null && n.token.Equals(frame.Token));
        if (node == null)
            return;
        if (frame.Type == ChsOutcomingMessageTypes.RoomClosed)
        {
            node.Reset();
            return;
        }
        Message message = ToMessage(frame.Type, frame.Content);
        if (message != null)
            RecvMessage(node.channel, message);
    }

    private static Message ToMessage(ChsOutcomingMessageTypes type, ByteString content)
    {
        if (type != ChsOutcomingMessageTypes.UserMessage && type != ChsOutcomingMessageTypes.SystemMessage)
            return null;
        ChsContentItemDTO item = ChsContentItemDTO.Parser.ParseFrom(content);
        string text = item.RawContent.ToStringUtf8();
        if (type == ChsOutcomingMessageTypes.SystemMessage)
            return Message.SystemMessage(text, MessageContext.Unknown);
        PlayerId author;
        PlayerId.TryParse(item.Author.ToStringUtf8(), out author);
        return new Message
        {
            authorId = author,
            author = item.AuthorName,
            isSelf = !author.IsInvalid && author == Overlay.playerId,
            colorTag = PremiumColor(item.PremiumType),
            message = text
        };
    }

    private static Color PremiumColor(ChsPremiumType premium)
    {
        switch (premium)
        {
            case ChsPremiumType.Gold:
                return new Color(1f, 0.84f, 0f, 1f);
            case ChsPremiumType.Silver:
                return new Color(0.75f, 0.75f, 0.8f, 1f);
            default:
                return Color.clear;
        }
    }

    #endregion
}
