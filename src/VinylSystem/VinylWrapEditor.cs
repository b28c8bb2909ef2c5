using System.Collections.Generic;
using UnityEngine;

namespace VinylSystem
{
    // Edits the livery of one car model: StartEditLivery takes copies of its layers, the layer operations work on
    // the layer being edited, CompleteEditLivery puts the layers on the car. Layers are drawn in list order (the
    // last one on top). A layer's position is a point in car space; screen positions go through the car's body box.
    public class VinylWrapEditor
    {
        private readonly VinylSystemKernel m_kernel;
        private readonly List<VinylLayer> m_layers = new List<VinylLayer>();
        private CarModel m_carModel;

        internal VinylWrapEditor(VinylSystemKernel kernel)
        {
            m_kernel = kernel;
        }

        public bool isLiveryEditing { get; private set; }

        public bool isLayerEditing
        {
            get { return editingLayer != null; }
        }

        public VinylLayer editingLayer { get; private set; }

        public CarModel carModel
        {
            get { return m_carModel; }
        }

        public IReadOnlyList<VinylLayer> layers
        {
            get { return m_layers; }
        }

        public int layersCount
        {
            get { return m_layers.Count; }
        }

        #region Livery

        public void StartEditLivery(CarModel model)
        {
            m_carModel = model;
            m_layers.Clear();
            m_layers.AddRange(m_kernel.GetLivery(model));
            editingLayer = null;
            isLiveryEditing = true;
        }

        public void CompleteEditLivery()
        {
            editingLayer = null;
            if (m_carModel != null)
            {
                m_kernel.SetLivery(m_carModel, m_layers);
            }
            isLiveryEditing = false;
        }

        // Copies of the given layers replace the livery's.
        public void ReplaceAllLayers(IEnumerable<VinylLayer> layers)
        {
            editingLayer = null;
            m_layers.Clear();
            m_layers.AddRange(VinylLayer.CopyAll(layers));
        }

        public void RemoveAllLayers()
        {
            editingLayer = null;
            m_layers.Clear();
        }

        // Copies of the livery's layers.
        public List<VinylLayer> CopyLayers()
        {
            return VinylLayer.CopyAll(m_layers);
        }

        #endregion

        #region Layers

        public bool IsMaxCountLayers()
        {
            return m_layers.Count >= VinylSystemConfig.config.maxLayers;
        }

        public VinylLayer GetLayer(int index)
        {
            return index >= 0 && index < m_layers.Count ? m_layers[index] : null;
        }

        public int IndexOfLayer(VinylLayer layer)
        {
            return m_layers.IndexOf(layer);
        }

        // A new layer of the vinyl on top of the others, with the vinyl's colour layers white (null at the limit).
        public VinylLayer CreateNewLayer(int rawId)
        {
            if (IsMaxCountLayers())
            {
                return null;
            }
            var layer = new VinylLayer();
            SetRawId(layer, rawId);
            m_layers.Add(layer);
            return layer;
        }

        // Puts the layer at the index (clamped).
        public void MoveLayer(VinylLayer layer, int index)
        {
            if (layer == null || !m_layers.Remove(layer))
            {
                return;
            }
            m_layers.Insert(Mathf.Clamp(index, 0, m_layers.Count), layer);
        }

        public void RemoveLayer(VinylLayer layer)
        {
            if (layer == null)
            {
                return;
            }
            if (layer == editingLayer)
            {
                editingLayer = null;
            }
            m_layers.Remove(layer);
        }

        public void StartEditLayer(VinylLayer layer)
        {
            editingLayer = layer != null && m_layers.Contains(layer) ? layer : null;
        }

        public void CompleteEditLayer()
        {
            editingLayer = null;
        }

        // A copy of the edited layer right above it (null at the limit).
        public VinylLayer DuplicateEditingLayer()
        {
            if (editingLayer == null || IsMaxCountLayers())
            {
                return null;
            }
            VinylLayer copy = editingLayer.Copy();
            m_layers.Insert(m_layers.IndexOf(editingLayer) + 1, copy);
            return copy;
        }

        #endregion

        #region Edited layer

        public void SetRawIdToEditingLayer(int rawId)
        {
            if (editingLayer != null)
            {
                SetRawId(editingLayer, rawId);
            }
        }

        // Moves the layer to where the screen point meets the car body (or, off the body, to the same depth).
        public void SetScreenSpacePositionToEditingLayer(Camera camera, Vector2 screenPosition)
        {
            if (editingLayer == null || camera == null)
            {
                return;
            }
            Transform car = carTransform;
            Ray ray = camera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
            Vector3 layerWorld = car != null ? car.TransformPoint(editingLayer.position) : editingLayer.position;
            if (car != null)
            {
                var localRay = new Ray(car.InverseTransformPoint(ray.origin), car.InverseTransformDirection(ray.direction));
                float distance;
                if (BodyBounds().IntersectRay(localRay, out distance) && distance > 0f)
                {
                    editingLayer.position = localRay.GetPoint(distance);
                    return;
                }
            }
            var plane = new Plane(-camera.transform.forward, layerWorld);
            float enter;
            if (plane.Raycast(ray, out enter))
            {
                Vector3 world = ray.GetPoint(enter);
                editingLayer.position = car != null ? car.InverseTransformPoint(world) : world;
            }
        }

        public Vector2 GetScreenSpacePositionOfEditingLayer(Camera camera)
        {
            if (editingLayer == null || camera == null)
            {
                return Vector2.zero;
            }
            Transform car = carTransform;
            Vector3 world = car != null ? car.TransformPoint(editingLayer.position) : editingLayer.position;
            Vector3 screen = camera.WorldToScreenPoint(world);
            return new Vector2(screen.x, screen.y);
        }

        // Projector orientation in world space.
        public void SetRotationToEditingLayer(Quaternion worldRotation)
        {
            if (editingLayer == null)
            {
                return;
            }
            Transform car = carTransform;
            editingLayer.rotation = car != null ? Quaternion.Inverse(car.rotation) * worldRotation : worldRotation;
        }

        public Quaternion GetWorldSpaceRotationOfEditingLayer()
        {
            if (editingLayer == null)
            {
                return Quaternion.identity;
            }
            Transform car = carTransform;
            return car != null ? car.rotation * editingLayer.rotation : editingLayer.rotation;
        }

        // Turns the decal about its projection axis, degrees.
        public void RotateEditingLayer(float degrees)
        {
            if (editingLayer != null)
            {
                editingLayer.rotation = editingLayer.rotation * Quaternion.AngleAxis(degrees, Vector3.forward);
            }
        }

        public void ScaleEditingLayer(float scale, float min, float max, bool additive)
        {
            ScaleEditingLayer(new Vector2(scale, scale), min, max, additive);
        }

        // Sets the size, or adds to it when additive; each axis clamped to [min, max].
        public void ScaleEditingLayer(Vector2 scale, float min, float max, bool additive)
        {
            if (editingLayer == null)
            {
                return;
            }
            Vector2 next = additive ? editingLayer.scale + scale : scale;
            editingLayer.scale = new Vector2(Mathf.Clamp(next.x, min, max), Mathf.Clamp(next.y, min, max));
        }

        public void SetFlipToEditingLayer(bool horizontal, bool value)
        {
            if (editingLayer == null)
            {
                return;
            }
            if (horizontal)
            {
                editingLayer.isHorizontalFlip = value;
            }
            else
            {
                editingLayer.isVerticalFlip = value;
            }
        }

        public void SetSymmetryToEditingLayer(bool value)
        {
            if (editingLayer != null)
            {
                editingLayer.isSymmetry = value;
            }
        }

        public void SetGroupMaskToEditingLayer(int mask)
        {
            if (editingLayer != null)
            {
                editingLayer.groupMask = mask;
            }
        }

        public void SetColorToEditingLayer(Color color, int index)
        {
            if (editingLayer != null && editingLayer.colors != null && index >= 0 && index < editingLayer.colors.Length)
            {
                editingLayer.colors[index] = color;
            }
        }

        public void SetColorsToEditingLayer(Color[] colors)
        {
            if (editingLayer != null && colors != null)
            {
                editingLayer.colors = (Color[])colors.Clone();
            }
        }

        #endregion

        private Transform carTransform
        {
            get { return m_carModel != null ? m_carModel.transform : null; }
        }

        private Bounds BodyBounds()
        {
            PelvaLix.Car physics = m_carModel != null ? m_carModel.GetComponentInParent<PelvaLix.Car>() : null;
            return physics != null ? physics.bodyBounds : new Bounds(new Vector3(0f, 0.65f, 0f), new Vector3(1.8f, 1.3f, 4.4f));
        }

        // The vinyl's colour layers: kept where the new vinyl has as many, white for the others.
        private static void SetRawId(VinylLayer layer, int rawId)
        {
            layer.rawId = rawId;
            VinylMeta.Vinyl meta = VinylMetaProvider.instance.meta.GetVinylById(rawId);
            int count = meta != null ? Mathf.Max(1, meta.colorsCount) : 1;
            Color[] old = layer.colors ?? new Color[0];
            var colors = new Color[count];
            for (int i = 0; i < count; i++)
            {
                colors[i] = i < old.Length ? old[i] : Color.white;
            }
            layer.colors = colors;
        }
    }
}
