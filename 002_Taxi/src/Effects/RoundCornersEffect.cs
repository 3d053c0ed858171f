/*
 * Adds a routed platform effect, resolved by the name NorvoDex.RoundCornersEffect, to any view
 * whose attached CornerRadius property changes.
 */
namespace Taxi.Effects
{
  using System.Linq;
  using Xamarin.Forms;

  public class RoundCornersEffect : RoutingEffect
  {
    public RoundCornersEffect() : base("NorvoDex.RoundCornersEffect")
    {
      
    }

    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
      propertyName: "CornerRadius",
      returnType: typeof(CornerRadius),
      declaringType: typeof(RoundCornersEffect),
      defaultValue: null,
      propertyChanged: OnCornerRadiusChanged);

    public static CornerRadius GetCornerRadius(BindableObject view)
    {
      return (CornerRadius)view.GetValue(CornerRadiusProperty);
    }

    public static void SetCornerRadius(BindableObject view, CornerRadius value)
    {
      view.SetValue(CornerRadiusProperty, value);
    }

    private static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
    {
      if (!(bindable is View visualElement)) return;

      // Adding only when absent keeps a single instance per view. No value removes the effect, so
      // it stays after any later change, even back to zero radii.
      var roundCorner = visualElement.Effects.OfType<RoundCornersEffect>().FirstOrDefault();

      if (roundCorner == null) visualElement.Effects.Add(new RoundCornersEffect());
    }
  }
}
