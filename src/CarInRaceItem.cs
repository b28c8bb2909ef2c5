/*
 * Holds one player car for the pre-race selector. The constructor stores the context and car meta,
 * then loads the car's catalog icon texture and builds a sprite from it. UnloadResources drops the
 * sprite and releases that texture.
 */
using UnityEngine;

public class CarInRaceItem : BaseListItem
{
	public UIXDSPreCombatContext context { get; private set; }

	public DB.Meta.PlayerCar meta { get; private set; }

	public Texture2D texSprite { get; private set; }

	public Sprite icon { get; private set; }

	public CarInRaceItem(UIXDSPreCombatContext context, DB.Meta.PlayerCar meta)
	{
		this.context = context;
		this.meta = meta;
		LoadResources();
	}

	public override void OnClick()
	{
		base.OnClick();
	}

	public override void OnDoubleClick()
	{
		base.OnDoubleClick();
	}

	public void LoadResources()
	{
		if (meta == null)
		{
			return;
		}
		texSprite = UIUtils.LoadUITexture("UI/Catalog/" + meta.icon);
		icon = UIUtils.CreateSprite(texSprite);
	}

	public void UnloadResources()
	{
		icon = null;
		UIUtils.UnloadTex(texSprite);
	}
}
