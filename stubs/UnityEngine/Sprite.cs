// Stand-in for Unity engine: Sprite and SpriteAtlas (blank art with the geometry callers read).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = 100f;
        private Vector4 m_border;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.m_texture = texture;
            s.m_rect = rect;
            s.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_pixelsPerUnit = pixelsPerUnit;
            s.m_border = border;
            s.name = texture.name;
            return s;
        }

        public Texture2D texture { get { return m_texture; } }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_rect.width, m_rect.height) / m_pixelsPerUnit;
                Vector2 center = (new Vector2(m_rect.width, m_rect.height) * 0.5f - m_pivot) / m_pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }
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
