using Binding;
using VinylSystem;

// A decal of the decal picker (id = vinyl raw id).
public class VinylListElementData : BaseIdentifiedListElementData
{
    public readonly TextureProperty icon = new TextureProperty();
    public readonly BoolProperty locked = new BoolProperty(false);

    public VinylListElementData(int rawId, string texturePath, bool locked)
    {
        m_id = rawId;
        icon.value = VinylSystemKernel.LoadPreviewTexture(texturePath);
        this.locked.value = locked;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        UIUtils.UnloadTexProp(icon);
    }
}
