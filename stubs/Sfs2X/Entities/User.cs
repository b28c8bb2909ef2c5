// Stand-in for SmartFox 2X client API: User and SFSUser (a logged-in user with its variables).
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        bool IsPlayer { get; }
        UserVariable GetVariable(string name);
        bool ContainsVariable(string name);
        void SetVariables(ICollection<UserVariable> userVariables);
    }

    public class SFSUser : User
    {
        private readonly Dictionary<string, UserVariable> m_variables = new Dictionary<string, UserVariable>();

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int PlayerId { get; set; }
        public bool IsItMe { get; private set; }

        public bool IsPlayer
        {
            get { return PlayerId > 0; }
        }

        public SFSUser(int id, string name, bool isItMe = false)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
            PlayerId = 1;
        }

        public UserVariable GetVariable(string name)
        {
            UserVariable v;
            m_variables.TryGetValue(name, out v);
            return v;
        }

        public bool ContainsVariable(string name)
        {
            return m_variables.ContainsKey(name);
        }

        // A null variable deletes the stored one (SmartFox semantics).
        public void SetVariable(UserVariable userVariable)
        {
            if (userVariable == null)
                return;
            if (userVariable.IsNull())
                m_variables.Remove(userVariable.Name);
            else
                m_variables[userVariable.Name] = userVariable;
        }

        public void SetVariables(ICollection<UserVariable> userVariables)
        {
            foreach (var v in userVariables)
                SetVariable(v);
        }

        public override string ToString()
        {
            return "[User: " + Name + ", Id: " + Id + ", isMe: " + IsItMe + "]";
        }
    }
}
