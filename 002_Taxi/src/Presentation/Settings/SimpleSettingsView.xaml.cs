/*
 * A compiled-XAML settings view that takes its view model from the constructor, uses it as the
 * binding context, and disposes it with itself.
 */
using System;
using Taxi.Presentation.Settings.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleSettingsView : ContentView , IDisposable
    {
        private readonly BaseSettingsViewModel _viewModel;
        public SimpleSettingsView(BaseSettingsViewModel vm)
        {
            this.InitializeComponent();
            // The same instance is kept in the field so Dispose can reach it after BindingContext
            // is cleared.
            BindingContext = _viewModel = vm;
        }
        public void Dispose()
        {
            // Disposing the injected view model here means that view model must not be reused
            // after this view is disposed.
            _viewModel.Dispose();
            BindingContext = null;
        }
    }
}
