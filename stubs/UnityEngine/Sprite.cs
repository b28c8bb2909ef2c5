// Stand-in for Unity engine: Sprite and SpriteAtlas (blank art with the geometry callers read).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_texture;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.m_texture = texture;
            s.name = texture.name;
            return s;
        }

        public Texture2D texture { get { return m_texture; } }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

        // The atlas art is not shipped: every name gives a blank sprite of that name (the same one each time).
        public Sprite GetSprite(string name)
        {
            Sprite sprite;
            if (!m_sprites.TryGetValue(name ?? "", out sprite))
            {
                sprite = (Sprite)Placeholders.For(typeof(Sprite), name ?? "");
                m_sprites[name ?? ""] = sprite;
            }
            return sprite;
        }
    }
}
