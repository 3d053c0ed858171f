using System.Collections;
using Xamarin.Forms;

namespace Taxi.Controls
{
    /// <summary>
    /// A row of tabs built from ItemsSource with ItemTemplate; tapping a tab sets SelectedIndex.
    /// </summary>
    public class TabsControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(TabsControl),
            propertyChanged: (bindable, oldValue, newValue) => ((TabsControl)bindable).BuildTabs());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(TabsControl),
            propertyChanged: (bindable, oldValue, newValue) => ((TabsControl)bindable).BuildTabs());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabsControl), 0, BindingMode.TwoWay);

        public static readonly BindableProperty StripeColorProperty = BindableProperty.Create(
            nameof(StripeColor), typeof(Color), typeof(TabsControl), Color.Default);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color StripeColor
        {
            get => (Color)GetValue(StripeColorProperty);
            set => SetValue(StripeColorProperty, value);
        }

        private void BuildTabs()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    var index = row.Children.Count;
                    var tab = (View)ItemTemplate.CreateContent();
                    tab.BindingContext = item;
                    tab.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = index) });
                    row.Children.Add(tab);
                }
            }
            Content = row;
        }
    }
}
