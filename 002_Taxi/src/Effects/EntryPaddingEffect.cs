namespace Taxi.Effects
{
  using Extension;
  using System.Linq;
  using Xamarin.Forms;

  /// <summary>
  /// Attached Padding adds or removes this effect so only entries with a positive padding carry it.
  /// The name is resolved to a platform effect registered under the "NorvoDex" group.
  /// </summary>
  public class EntryPaddingEffect : RoutingEffect
  {
    

    protected EntryPaddingEffect() : base("NorvoDex.EntryPaddingEffect")
    {
        
    }

    public static readonly BindableProperty PaddingProperty = BindableProperty.CreateAttached(
      propertyName: "Padding",
       returnType: typeof(Thickness),
       declaringType: typeof(EntryPaddingEffect),
       defaultValue: new Thickness(),
       propertyChanged: OnPaddingChanged
      );

    public static Thickness GetPadding(BindableObject view)
    {
      return (Thickness)view.GetValue(PaddingProperty);
    }

    public static void SetPadding(BindableObject view, Thickness value)
    {
      view.SetValue(PaddingProperty, value);
    }

    private static void OnPaddingChanged(BindableObject bindable, object oldValue, object newValue)
    {
      // Only a View has an Effects collection; other bindables are ignored.
      if (!(bindable is View visualElement)) return;

      var thickness = (Thickness)newValue;

      // Adds at most one instance, so setting the padding repeatedly does not stack effects.
      if (thickness.IsAnyPositive())
      {
        var padding = visualElement.Effects.OfType<EntryPaddingEffect>().FirstOrDefault();

        if (padding == null) visualElement.Effects.Add(new EntryPaddingEffect());
      }

      // An all-zero or negative thickness drops the effect, so the platform renderer no longer
      // applies padding.
      if (!thickness.IsAnyPositive())
      {
        var padding = visualElement.Effects.OfType<EntryPaddingEffect>().FirstOrDefault();

        if (padding != null) visualElement.Effects.Remove(padding);
      }
    }
  }
}
