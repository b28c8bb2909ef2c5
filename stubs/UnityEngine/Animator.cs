// Stand-in for Unity engine: Animator (triggers are accepted; nothing is animated).
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }
}
