// Stand-in for SmartFox 2X client API: Room and SFSRoom (a room with its users and variables, as the client sees it).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface Room
    {
        int Id { get; }
        string Name { get; }
        bool IsJoined { get; set; }
        int UserCount { get; }
        int MaxUsers { get; }
        List<User> PlayerList { get; }
        User GetUserById(int id);
        bool ContainsUser(User user);
        RoomVariable GetVariable(string name);
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        private readonly List<User> m_users = new List<User>();
        private readonly Dictionary<string, RoomVariable> m_variables = new Dictionary<string, RoomVariable>();
        private int m_userCount;

        public int Id { get; private set; }
        public string Name { get; set; }
        public string GroupId { get; private set; }
        public bool IsJoined { get; set; }
        public int MaxUsers { get; set; }

        public SFSRoom(int id, string name, string groupId = "default")
        {
            Id = id;
            Name = name;
            GroupId = groupId;
        }

        // Joined rooms count their user list; others keep the count the server sent.
        public int UserCount
        {
            get { return IsJoined ? m_users.Count : m_userCount; }
            set { m_userCount = value; }
        }

        public List<User> PlayerList
        {
            get { return m_users.Where(u => u.IsPlayer).ToList(); }
        }

        public void AddUser(User user)
        {
            if (GetUserById(user.Id) == null)
                m_users.Add(user);
        }

        public void RemoveUser(User user)
        {
            m_users.RemoveAll(u => u.Id == user.Id);
        }

        public void ClearUsers()
        {
            m_users.Clear();
        }

        public User GetUserById(int id)
        {
            return m_users.Find(u => u.Id == id);
        }

        public bool ContainsUser(User user)
        {
            return user != null && GetUserById(user.Id) != null;
        }

        public RoomVariable GetVariable(string name)
        {
            RoomVariable v;
            m_variables.TryGetValue(name, out v);
            return v;
        }

        public bool ContainsVariable(string name)
        {
            return m_variables.ContainsKey(name);
        }

        public void SetVariable(RoomVariable roomVariable)
        {
            if (roomVariable == null)
                return;
            if (roomVariable.IsNull())
                m_variables.Remove(roomVariable.Name);
            else
                m_variables[roomVariable.Name] = roomVariable;
        }

        public override string ToString()
        {
            return "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]";
        }
    }
}
