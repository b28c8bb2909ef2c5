using System.Collections.Generic;
using UnityEngine;

namespace VinylSystem
{
    // The livery system: the editor and the livery shown on each car model.
    public class VinylSystemKernel : Singleton<VinylSystemKernel>
    {
        private const string PreviewShader = "UI/Default";

        private readonly Dictionary<CarModel, List<VinylLayer>> m_liveries = new Dictionary<CarModel, List<VinylLayer>>();

        public VinylWrapEditor editor { get; private set; }

        private VinylSystemKernel()
        {
            editor = new VinylWrapEditor(this);
        }

        // The layers shown on the car model (a copy).
        public List<VinylLayer> GetLivery(CarModel model)
        {
            if (model != null && m_liveries.TryGetValue(model, out List<VinylLayer> layers))
            {
                return VinylLayer.CopyAll(layers);
            }
            return new List<VinylLayer>();
        }

        public void SetLivery(CarModel model, IEnumerable<VinylLayer> layers)
        {
            if (model == null)
            {
                return;
            }
            PruneDestroyed();
            m_liveries[model] = VinylLayer.CopyAll(layers);
        }

        public static Texture2D LoadPreviewTexture(string path)
        {
            return UIUtils.LoadUITexture(path);
        }

        public static Material CreatePreviewMaterial()
        {
            return new Material(Shader.Find(PreviewShader));
        }

        // Colour layer i of the decal goes to "_Color<i>".
        public static void SetupPreviewMaterial(Material material, Color[] colors)
        {
            if (material == null || colors == null)
            {
                return;
            }
            for (int i = 0; i < colors.Length; i++)
            {
                material.SetColor("_Color" + i, colors[i]);
            }
        }

        private void PruneDestroyed()
        {
            var dead = new List<CarModel>();
            foreach (CarModel model in m_liveries.Keys)
            {
                if (model == null)
                {
                    dead.Add(model);
                }
            }
            foreach (CarModel model in dead)
            {
                m_liveries.Remove(model);
            }
        }
    }
}
