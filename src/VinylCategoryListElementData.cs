using System.Collections.Generic;
using Binding;
using GameOverlay;
using UnityEngine;
using VinylSystem;

// A category tab of the decal picker; locked while its DLC is not installed.
public class VinylCategoryListElementData : BaseIdentifiedListElementData
{
    public readonly SpriteProperty icon = new SpriteProperty();
    public readonly StringProperty title = new StringProperty();
    public readonly BoolProperty locked = new BoolProperty(false);
    public readonly StringProperty dlcName = new StringProperty();

    public DLCCode dlcCode { get; private set; }

    public VinylCategoryListElementData(Sprite icon, string name, int id, DLCCode dlcCode)
    {
        m_id = id;
        this.dlcCode = dlcCode;
        this.icon.value = icon;
        title.value = LocalizationService.Localize(name);
        UpdateData();
    }

    // The DLC may have been installed meanwhile.
    public void UpdateData()
    {
        bool hasDlc = dlcCode != DLCCode.NONE;
        locked.value = hasDlc && !Overlay.instance.IsDLCInstalled(dlcCode);
        dlcName.value = hasDlc ? Overlay.instance.GetDLCName(dlcCode) : string.Empty;
    }

    // New rows for the category's vinyls.
    public IEnumerable<BaseListElementData> GetVinylsElements()
    {
        var result = new List<BaseListElementData>();
        foreach (VinylMeta.Vinyl vinyl in VinylMetaProvider.instance.meta.GetVinylsByCategory(id))
        {
            result.Add(new VinylListElementData(vinyl.id, vinyl.texturePath, locked.value));
        }
        return result;
    }
}
