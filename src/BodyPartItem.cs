/// <summary>
/// Model for one body part in a list: it carries icon, title, lock and price data, and hands clicks
/// and apply requests to its customization context.
/// </summary>
public class BodyPartItem : BaseListItem {
   private UIBodyCustomizationContext m_context;
   public UnityEngine.Sprite icon;
   public string title;
   public Customization.CarPart part {
      get;
      private set;
   }

   public bool locked;
   public int price;
   public int discountedPrice;
   public bool selected;
   /// <summary>
   /// The context is kept for later callbacks, so OnClick and OnApply need it to be set.
   /// </summary>
   public BodyPartItem (UIBodyCustomizationContext context, Customization.CarPart part) {
      m_context = context;
      _ = (UnityEngine.Object)m_context != (UnityEngine.Object)null;
      this.part = part;
      locked = false;
      price = 0;
   }

   public override void OnClick () {
      m_context.OnSelectBodyPart(this);
   }

   public void OnApply () {
      m_context.OnApplyBodyPart(this);
   }
}
