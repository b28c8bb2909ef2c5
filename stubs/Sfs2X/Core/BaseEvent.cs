// Stand-in for SmartFox 2X client API: events (BaseEvent, SFSEvent names, listener delegate).
using System.Collections;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type { get; protected set; }
        public IDictionary Params { get; protected set; }

        public BaseEvent(string type, IDictionary args = null)
        {
            Type = type;
            Params = args ?? new Hashtable();
        }

        public override string ToString()
        {
            return Type;
        }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe";
        public const string ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string ROOM_CREATION_ERROR = "roomCreationError";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string EXTENSION_RESPONSE = "extensionResponse";
        public const string OBJECT_MESSAGE = "objectMessage";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string SOCKET_ERROR = "socketError";
        public const string UDP_INIT = "udpInit";

        public SFSEvent(string type, IDictionary args = null) : base(type, args)
        {
        }
    }
}
