// Stand-in for Unity engine: Renderer, MeshRenderer (plain state).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[0];
        private bool m_instanced;

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1];
                m_sharedMaterials[0] = value;
                m_instanced = false;
            }
        }

        // Like Unity, reading material(s) instantiates the shared materials for this renderer.
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        private void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            for (int i = 0; i < m_sharedMaterials.Length; i++)
            {
                if (m_sharedMaterials[i] != null) m_sharedMaterials[i] = new Material(m_sharedMaterials[i]) { name = m_sharedMaterials[i].name + " (Instance)" };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
