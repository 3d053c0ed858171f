using System;
using Xamarin.Forms;

namespace Taxi.Controls
{
    /// <summary>
    /// A box that toggles Checked on tap and shows a tick while checked.
    /// </summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            nameof(Checked), typeof(bool), typeof(CheckBox), false,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).OnCheckedChanged((bool)newValue));

        public static readonly BindableProperty CheckboxBackgroundColorProperty = BindableProperty.Create(
            nameof(CheckboxBackgroundColor), typeof(Color), typeof(CheckBox), Color.Default);

        public static readonly BindableProperty TickColorProperty = BindableProperty.Create(
            nameof(TickColor), typeof(Color), typeof(CheckBox), Color.Black);

        private readonly Label _tick = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public CheckBox()
        {
            _tick.SetBinding(Label.TextColorProperty, new Binding(nameof(TickColor), source: this));
            _tick.SetBinding(BackgroundColorProperty, new Binding(nameof(CheckboxBackgroundColor), source: this));
            Content = _tick;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public Color CheckboxBackgroundColor
        {
            get => (Color)GetValue(CheckboxBackgroundColorProperty);
            set => SetValue(CheckboxBackgroundColorProperty, value);
        }

        public Color TickColor
        {
            get => (Color)GetValue(TickColorProperty);
            set => SetValue(TickColorProperty, value);
        }

        private void OnCheckedChanged(bool value)
        {
            _tick.Text = value ? "✓" : string.Empty;
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
        }
    }
}
