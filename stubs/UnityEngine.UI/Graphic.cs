// Stand-in for Unity UI: Graphic, MaskableGraphic, Image, RawImage, Text (plain state, material modifiers applied).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultGraphicMaterial;

        protected Material m_Material;
        private Color m_Color = Color.white;
        private Material m_materialForRendering;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_defaultGraphicMaterial == null) s_defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                return s_defaultGraphicMaterial;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color.Equals(value)) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        // The material after every IMaterialModifier on the object had its say (recomputed when marked dirty).
        public virtual Material materialForRendering
        {
            get
            {
                if (m_materialForRendering == null) m_materialForRendering = ComputeMaterialForRendering();
                return m_materialForRendering;
            }
        }

        private Material ComputeMaterialForRendering()
        {
            Material current = material;
            foreach (Component c in GetComponents<Component>())
            {
                IMaterialModifier modifier = c as IMaterialModifier;
                Behaviour b = c as Behaviour;
                if (modifier == null || (b != null && !b.isActiveAndEnabled)) continue;
                current = modifier.GetModifiedMaterial(current);
            }
            return current;
        }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty() { }

        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty()
        {
            m_materialForRendering = isActiveAndEnabled ? ComputeMaterialForRendering() : null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_materialForRendering = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture { get { return m_Texture; } }

    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
            }
        }

        public FontStyle fontStyle { get; set; }
    }
}
