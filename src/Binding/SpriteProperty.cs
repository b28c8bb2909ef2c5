using UnityEngine;

namespace Binding
{
    // A sprite (icon, glyph).
    public class SpriteProperty : Base.Property<Sprite>
    {
        public SpriteProperty()
        {
        }

        public SpriteProperty(Sprite startValue) : base(startValue)
        {
        }
    }
}
