/*
 * Keeps a routed platform border effect, resolved by the name NorvoDex.SlimBorderEffect, on a view
 * only while its attached BorderColor differs from Color.Default.
 */
namespace Taxi.Effects
{
  using System.Linq;
  using Xamarin.Forms;

  public class SlimBorderEffect : RoutingEffect
  {
    public SlimBorderEffect() : base("NorvoDex.SlimBorderEffect")
    {
      
    }

    public static readonly BindableProperty BorderColorProperty = BindableProperty.CreateAttached(
      propertyName: "BorderColor",
      returnType: typeof(Color),
      declaringType: typeof(SlimBorderEffect),
      defaultValue: Color.Default,
      propertyChanged: OnBorderColorChanged);

    public static Color GetBorderColor(BindableObject view)
    {
      return (Color)view.GetValue(BorderColorProperty);
    }

    public static void SetBorderColor(BindableObject view, Color value)
    {
      view.SetValue(BorderColorProperty, value);
    }

    private static void OnBorderColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
      if (!(bindable is View visualElement)) return;

      var color = (Color)newValue;

      // Color.Default is the off value: for example, setting Red adds one effect, setting Blue
      // keeps that same one, and setting Color.Default again removes it.
      if (color != Color.Default)
      {
        // Checking before adding stops repeated color changes from stacking duplicate effects.
        var border = visualElement.Effects.OfType<SlimBorderEffect>().FirstOrDefault();

        if (border == null) visualElement.Effects.Add(new SlimBorderEffect());
      }

      if (color == Color.Default)
      {
        var border = visualElement.Effects.OfType<SlimBorderEffect>().FirstOrDefault();

        if (border != null) visualElement.Effects.Remove(border);
      }
    }
  }
}
