/*
 * Shows a route's address points as rows that are built in code rather than XAML. The view model
 * sends view events through MessagingCenter, and this view adds or removes a row for each event on
 * the main thread, then reports each removal back. Row positions in AddressesStack are expected to
 * match indices in the view model's Addresses list. Subscribing before calling OnAppearing means
 * any ViewEvent that OnAppearing sends reaches this view. Dispose ends the subscription.
 */
using System;
using Taxi.Controls.Abstract;
using Taxi.Helpers;
using Taxi.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Price
{
    public partial class CalculateRoutePage : ContentView, IDisposable
    {
        private readonly CalculateRouteViewModel _viewModel;

        public CalculateRoutePage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = _viewModel = new CalculateRouteViewModel();

            MessagingCenter.Subscribe<CalculateRouteViewModel, object>(
                this, MessageKeys.ViewEvent, HandleViewEvent);

            _viewModel.OnAppearing();
        }

        private void HandleViewEvent(CalculateRouteViewModel vm, object @event)
        {
            // Messages may arrive off the UI thread, so all changes to the view are marshalled to
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
               {
                   switch (@event)
                   {
                       case CalculateRouteViewEvent.AddAddressPointView e:
                           AddAddressView(e.Data);
                           break;

                       case CalculateRouteViewEvent.RemoveAddressPointView e:
                           RemoveAddressView(e.Index);
                           break;

                       case CalculateRouteViewEvent.ShowAlert e:
                           // The alert task is not awaited, so the handler returns without waiting
                           // for the user to dismiss the dialog.
                           TaxiNavigationStack.Instance.DisplayAlertAsync("", e.Message, AppResources.DialogOk);
                           break;
                   }
               });
        }

        private void AddAddressView(AddressViewModel vm)
        {
            var button = new Button();
            button.Style = (Style)Resources["ButtonEntryStyle"];
            Taxi.Effects.ButtonTextAlignmentEffect.SetTextAlignment(button, TextAlignment.Start);
            // The index is fixed into the binding path when the row is created, so index 2 gives
            // "Addresses[2].Name", resolved against the inherited view model BindingContext.
            button.SetBinding(Button.TextProperty, $"{nameof(CalculateRouteViewModel.Addresses)}[{vm.Index}].{nameof(AddressViewModel.Name)}");
            button.SetBinding(Button.CommandProperty, nameof(CalculateRouteViewModel.SelectAddressCommand));
            button.CommandParameter = vm.Index;

            var removeButton = new Button();
            removeButton.Style = (Style)Resources["RemoveAddressButtonStyle"];
            removeButton.SetBinding(Button.IsVisibleProperty, $"{nameof(CalculateRouteViewModel.Addresses)}[{vm.Index}].{nameof(AddressViewModel.Removable)}");
            removeButton.SetBinding(Button.CommandProperty, nameof(CalculateRouteViewModel.RemoveRoutePointCommand));
            removeButton.CommandParameter = vm.Index;

            // The first column takes the remaining width and the second is fixed at 30 units for
            // the remove button.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(30)}
                },
                Children =
                {
                    {button, 0, 0},
                    {removeButton, 1, 0}
                }
            };

            AddressesStack.Children.Add(grid);
        }

        private void RemoveAddressView(int index)
        {
            // Clearing the context detaches the row's bindings before it leaves the stack.
            AddressesStack.Children[index].BindingContext = null;
            AddressesStack.Children.RemoveAt(index);
            // The view model is told only after the row is gone, so stack positions and indices
            // stay in step.
            _viewModel.OnRoutePointViewRemoved(index);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<CalculateRouteViewModel, object>(this, MessageKeys.ViewEvent);
        }
    }
}
