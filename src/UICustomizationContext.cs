/// <summary>
/// Binding target that names which car surface is being customized, with an extension that maps
/// each surface state to its matching paint game feature.
/// </summary>
public class UICustomizationContext : Binding.Base.BaseBindingBehaviourTarget {
   public enum EStateType {
      Body, Rims, Spokes, Glass, Smoke
   }

   protected override void OnActivate () {
      base.OnActivate();
   }

   protected override void OnDeactivate () {
      base.OnDeactivate();
   }
}
internal static class ECustomizationStateTypeExtensions
{
    public static DB.Meta.GameGlobalFeature AsGameFeature(this UICustomizationContext.EStateType stateType)
    {
        // Each of the five states has its own feature. Unknown is reached only for values outside
        // the enum, such as a cast integer like (EStateType)7.
        return stateType switch
        {
            UICustomizationContext.EStateType.Body => DB.Meta.GameGlobalFeature.PaintCar,
            UICustomizationContext.EStateType.Rims => DB.Meta.GameGlobalFeature.PaintRim,
            UICustomizationContext.EStateType.Spokes => DB.Meta.GameGlobalFeature.PaintSpokes,
            UICustomizationContext.EStateType.Glass => DB.Meta.GameGlobalFeature.PaintGlass,
            UICustomizationContext.EStateType.Smoke => DB.Meta.GameGlobalFeature.PaintSmoke,
            _ => DB.Meta.GameGlobalFeature.Unknown,
        };
    }
}
