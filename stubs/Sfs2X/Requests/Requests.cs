// Stand-in for SmartFox 2X client API: the requests the game sends (each becomes one protocol message).
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        internal abstract string Command { get; }
        internal bool IsUdp { get; set; }

        // Returns the message parameters, or null (with an error) when the request cannot be sent.
        internal abstract ISFSObject Build(SmartFox sfs, out string error);

        public override string ToString()
        {
            return GetType().Name;
        }
    }

    public class LoginRequest : BaseRequest
    {
        private readonly string m_userName;
        private readonly string m_password;
        private readonly string m_zoneName;
        private readonly ISFSObject m_params;

        public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null)
        {
            m_userName = userName;
            m_password = password;
            m_zoneName = zoneName;
            m_params = parameters;
        }

        internal override string Command { get { return "login"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            error = null;
            if (sfs.MySelf != null)
            {
                error = "You are already logged in";
                return null;
            }
            var p = new SFSObject();
            p.PutUtfString("un", m_userName ?? "");
            p.PutUtfString("pw", m_password ?? "");
            p.PutUtfString("zn", m_zoneName ?? sfs.Config.Zone ?? "");
            p.PutSFSObject("p", m_params ?? new SFSObject());
            return p;
        }
    }

    public class SubscribeRoomGroupRequest : BaseRequest
    {
        private readonly string m_groupId;

        public SubscribeRoomGroupRequest(string groupId)
        {
            m_groupId = groupId;
        }

        internal override string Command { get { return "subscribeGroup"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            error = string.IsNullOrEmpty(m_groupId) ? "Invalid groupId" : null;
            var p = new SFSObject();
            p.PutUtfString("g", m_groupId ?? "");
            return error == null ? p : null;
        }
    }

    public class JoinRoomRequest : BaseRequest
    {
        private readonly string m_name;
        private readonly string m_password;

        public JoinRoomRequest(string name, string pass = null)
        {
            m_name = name;
            m_password = pass;
        }

        internal override string Command { get { return "join"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            error = string.IsNullOrEmpty(m_name) ? "Missing Room name" : null;
            var p = new SFSObject();
            p.PutUtfString("n", m_name ?? "");
            p.PutUtfString("pw", m_password ?? "");
            return error == null ? p : null;
        }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        private readonly Room m_room;

        public LeaveRoomRequest(Room room = null)
        {
            m_room = room;
        }

        internal override string Command { get { return "leave"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            error = room == null ? "You are not joined in any rooms" : null;
            if (room == null)
                return null;
            var p = new SFSObject();
            p.PutInt("r", room.Id);
            return p;
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        private readonly List<UserVariable> m_vars;

        public SetUserVariablesRequest(ICollection<UserVariable> userVariables)
        {
            m_vars = new List<UserVariable>(userVariables ?? new List<UserVariable>());
        }

        internal override string Command { get { return "setUserVars"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            error = m_vars.Count == 0 ? "No variables were specified" : null;
            var p = new SFSObject();
            p.PutSFSArray("v", Core.SFSProtocol.EncodeVariables(m_vars));
            return error == null ? p : null;
        }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        private readonly List<RoomVariable> m_vars;

        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables)
        {
            m_vars = new List<RoomVariable>(roomVariables ?? new List<RoomVariable>());
        }

        internal override string Command { get { return "setRoomVars"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            Room room = sfs.LastJoinedRoom;
            error = room == null ? "You are not joined in any rooms" : m_vars.Count == 0 ? "No variables were specified" : null;
            if (error != null)
                return null;
            var p = new SFSObject();
            p.PutInt("r", room.Id);
            p.PutSFSArray("v", Core.SFSProtocol.EncodeVariables(m_vars));
            return p;
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        private readonly string m_extCmd;
        private readonly ISFSObject m_params;
        private readonly Room m_room;

        public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
        {
            m_extCmd = extCmd;
            m_params = parameters;
            m_room = room;
            IsUdp = useUDP;
        }

        internal override string Command { get { return "ext"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            error = string.IsNullOrEmpty(m_extCmd) ? "Missing extension command" : null;
            var p = new SFSObject();
            p.PutUtfString("cmd", m_extCmd ?? "");
            p.PutSFSObject("p", m_params ?? new SFSObject());
            p.PutInt("r", m_room != null ? m_room.Id : -1);
            return error == null ? p : null;
        }
    }

    public class ObjectMessageRequest : BaseRequest
    {
        private readonly ISFSObject m_obj;
        private readonly Room m_room;
        private readonly List<User> m_recipients;

        public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null, ICollection<User> recipients = null)
        {
            m_obj = obj;
            m_room = targetRoom;
            m_recipients = recipients == null ? null : new List<User>(recipients);
        }

        internal override string Command { get { return "objMsg"; } }

        internal override ISFSObject Build(SmartFox sfs, out string error)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            error = room == null ? "You are not joined in any rooms" : m_obj == null ? "Object message is null" : null;
            if (error != null)
                return null;
            var p = new SFSObject();
            p.PutInt("r", room.Id);
            p.PutSFSObject("m", m_obj);
            if (m_recipients != null)
            {
                var ids = new List<int>();
                foreach (var u in m_recipients)
                    if (u != null)
                        ids.Add(u.Id);
                p.PutIntArray("rc", ids.ToArray());
            }
            return p;
        }
    }
}
