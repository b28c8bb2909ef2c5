/// <summary>
/// Bindable view state for one saved color preset slot: SetColor stores a CarColorFavorite, pushes
/// its main, specular and duo colors into the three color properties, and clears the empty flag.
/// </summary>
public class UIColorPresetContext : Binding.Base.BaseBindingBehaviourTarget {
   public readonly Binding.Base.Property<bool> selected = new Binding.BoolProperty();
   public readonly Binding.Base.Property<UnityEngine.Color> mainColor = new Binding.ColorProperty();
   public readonly Binding.Base.Property<UnityEngine.Color> layerOneColor = new Binding.ColorProperty();
   public readonly Binding.Base.Property<UnityEngine.Color> layerTwoColor = new Binding.ColorProperty();
   /// <summary>
   /// A slot starts empty until SetColor is called, and nothing here sets this back to true.
   /// </summary>
   public readonly Binding.Base.Property<bool> isEmpty = new Binding.BoolProperty(true);
   public CarColorFavorite color { get; private set; }

   protected override void OnActivate () {
      base.OnActivate();
   }

   protected override void OnDeactivate () {
      base.OnDeactivate();
   }

   public void SetColor (CarColorFavorite color) {
      isEmpty.value = false;
      this.color = color;
      mainColor.value = this.color.colorMain;
      layerOneColor.value = this.color.colorSpecular;
      layerTwoColor.value = this.color.colorDuo;
   }
}
