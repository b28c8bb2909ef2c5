using UnityEngine;

namespace Binding
{
    // A material (previews).
    public class MaterialProperty : Base.Property<Material>
    {
        public MaterialProperty()
        {
        }

        public MaterialProperty(Material startValue) : base(startValue)
        {
        }
    }
}
