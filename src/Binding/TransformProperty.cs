using UnityEngine;

namespace Binding
{
    // A transform (a node the view attaches to).
    public class TransformProperty : Base.Property<Transform>
    {
        public TransformProperty()
        {
        }

        public TransformProperty(Transform startValue) : base(startValue)
        {
        }
    }
}
