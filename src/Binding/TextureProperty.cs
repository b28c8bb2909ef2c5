using UnityEngine;

namespace Binding
{
    // A texture (avatar, preview, render target).
    public class TextureProperty : Base.Property<Texture>
    {
        public TextureProperty()
        {
        }

        public TextureProperty(Texture startValue) : base(startValue)
        {
        }
    }
}
