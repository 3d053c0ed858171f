/*
 * Shows a web source full-screen under a header titled by the caller, with the navigation bar
 * hidden, and pops itself when the back button is clicked. A flag set true in the constructor is
 * cleared on the first back click, so later clicks during the pop do nothing. The page slides in
 * from the bottom with a short animation.
 */
#pragma warning disable 1591

namespace Taxi.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class WebPage : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
        
        private bool _canNavigate;
        
        public WebPage(WebViewSource uri, string title) {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.HeaderControl.Title = title;
            
            this.LocalView.Source = uri;
            this.SetCanNavigate(true);
        } 
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Records in shared app state that the visible page is not the main page, each time
            // this page appears.
            App.IsMainpage = false;
        }  
        
        private async void BackButtonClicked(object sender, EventArgs e) {
            if (this.CanNavigate()) {
                // Clearing the flag before awaiting means a second click while PopAsync runs is
                // ignored.
                this.SetCanNavigate(false);
                await Navigation.PopAsync(true);
            }
        }
        
        public void OnAnimationStarted(bool isPopAnimation) {
        }
        
        public void OnAnimationFinished(bool isPopAnimation) {      
        }
        
        public FormsControls.Base.IPageAnimation PageAnimation {
            get {
                // Each read builds a new animation object.
                return new FormsControls.Base.SlidePageAnimation {
            Duration = FormsControls.Base.AnimationDuration.Short,
            Subtype = FormsControls.Base.AnimationSubtype.FromBottom
                };
            }
        }
        
        private void SetCanNavigate(bool value) {
            _canNavigate = value;
        }
        
        private bool CanNavigate() {
            return _canNavigate;
        }
    }
}
#pragma warning restore 1591
