// Stand-in for the SlideOverKit NuGet package (not served here): only the members the app calls.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        VerticalUp,
        HorizontalRight
    }

    public class SlideMenuView : ContentView
    {
        private static readonly BindablePropertyKey IsShownPropertyKey = BindableProperty.CreateReadOnly(nameof(IsShown),
            typeof(bool), typeof(SlideMenuView), false, propertyChanged: OnIsShownChanged);

        public static readonly BindableProperty IsShownProperty = IsShownPropertyKey.BindableProperty;

        private double _draggerButtonHeight;

        public event Action<bool> IsShownChanged;

        public event Action<Rectangle> PositionChanged;

        public bool IsShown => (bool)GetValue(IsShownProperty);

        public bool IsFullScreen { get; set; }

        public bool IsAlwaysOnTop { get; set; }

        public MenuOrientation MenuOrientations { get; set; }

        public double DraggerButtonHeight
        {
            get => _draggerButtonHeight;
            set
            {
                _draggerButtonHeight = value;
                UpdatePosition();
            }
        }

        public Color BackgroundViewColor { get; set; }

        public int AnimationDurationMillisecond { get; set; }

        public bool EnableBackgroundOverlay { get; set; }

        public bool GetIsShown() => IsShown;

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        internal void SetIsShown(bool isShown) => SetValue(IsShownPropertyKey, isShown);

        private static void OnIsShownChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var menu = (SlideMenuView)bindable;
            menu.UpdatePosition();
            menu.IsShownChanged?.Invoke((bool)newValue);
        }

        // Where the menu sits on its page: shown in full, or hidden except for the dragger (up menus) or entirely (side menus).
        private void UpdatePosition()
        {
            if (!(Parent is Page page) || page.Width <= 0 || page.Height <= 0) return;

            var width = WidthRequest > 0 ? WidthRequest : page.Width;
            var height = HeightRequest > 0 ? HeightRequest : page.Height;
            var rect = MenuOrientations == MenuOrientation.VerticalUp
                ? new Rectangle(0, page.Height - (IsShown ? height : DraggerButtonHeight), width, height)
                : new Rectangle(page.Width - (IsShown ? width : 0), 0, width, height);
            PositionChanged?.Invoke(rect);
        }
    }

    public class MenuContainerPage : ContentPage
    {
        private readonly Dictionary<string, SlideMenuView> _menus = new Dictionary<string, SlideMenuView>();
        private bool _isAppeared;

        // The menus by key, for the screen that shows them over the page.
        public IReadOnlyDictionary<string, SlideMenuView> SlideMenus => _menus;

        public void AddSlideMenu(string key, SlideMenuView menu)
        {
            _menus[key] = menu;
            menu.Parent = this;
            if (_isAppeared) menu.OnAppearing();
        }

        public T GetSlideMenu<T>(string key) where T : SlideMenuView =>
            _menus.TryGetValue(key, out var menu) ? menu as T : null;

        public void ShowMenu(string key) => _menus[key].SetIsShown(true);

        public void HideMenu(string key) => _menus[key].SetIsShown(false);

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _isAppeared = true;
            foreach (var menu in _menus.Values) menu.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _isAppeared = false;
            foreach (var menu in _menus.Values) menu.OnDisappearing();
            base.OnDisappearing();
        }
    }
}
