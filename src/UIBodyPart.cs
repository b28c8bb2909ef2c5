/// <summary>
/// View controller for a BodyPartItem. SetItem copies the item's display fields into bindable
/// properties, and the button handlers play input feedback before forwarding a click or an apply to
/// the bound item.
/// </summary>
public class UIBodyPart : BaseItemController<BodyPartItem> {
   private UnityEngine.UI.Image m_buttonImage;
   public Binding.Base.Property<UnityEngine.Sprite> icon = new Binding.SpriteProperty();
   public Binding.Base.Property<string> title = new Binding.StringProperty();
   public Binding.Base.Property<bool> locked = new Binding.BoolProperty();
   public Binding.Base.Property<int> price = new Binding.IntProperty();
   public Binding.Base.Property<int> discountedPrice = new Binding.IntProperty();
   private void Awake () {
      UnityEngine.UI.Button a = this.GetComponentInChildren<UnityEngine.UI.Button>(true);
      if ((UnityEngine.Object)a != (UnityEngine.Object)null) {
         m_buttonImage = ((UnityEngine.UI.Selectable)a).image;
      }
   }

   public override void OnClick () {
      // m_item stays null until an item is bound, so clicks that come before SetItem are ignored.
      if (m_item != null) {
         GameInput.InputManager.PlayClickSound();
         m_item.OnClick();
      }
   }

   public void OnApply () {
      if (m_item != null)
      {
         // OnApply is passed to PlayClickEffect as a callback instead of being called here, so
         // whether and when it runs is up to PlayClickEffect.
         GameInput.InputManager.instance.PlayClickEffect(null, new System.Action(m_item.OnApply), true);
      }
   }

   public override void SetItem (BodyPartItem newItem) {
      if (newItem != null) {
         icon.value = newItem.icon;
         title.value = newItem.title;
         locked.value = newItem.locked;
         price.value = newItem.price;
         discountedPrice.value = newItem.discountedPrice;
      }

      // A null item skips the copy, so the properties keep showing the previous item, but the null
      // is still passed to the base.
      base.SetItem(newItem);
   }
}
