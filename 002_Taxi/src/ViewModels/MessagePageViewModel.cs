/*
 * Backs a message page that shows a text and, when possible, a service phone number with a call
 * action. The city used is the session's current city or, failing that, the stored city with id 1.
 * The constructor starts that lookup without awaiting it, so ServicePhoneNumber and IsCitySet
 * appear later through change notifications. Each property setter raises PropertyChanged only when
 * the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JetBrains.Annotations;
using Taxi.DataAccess;
using Taxi.Networking;
using Taxi.Utilities;
using Xamarin.Forms;

namespace Taxi.ViewModels
{
    public sealed class MessagePageViewModel : INotifyPropertyChanged
    {
        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                // Uses an ordinal comparison; setting the same text, or null again, raises no
                // event.
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }
                
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        
        private ICommand _callServiceCommand;

        public ICommand CallServiceCommand
        {
            get => _callServiceCommand;
            private set
            {
                if (Equals(_callServiceCommand, value))
                {
                    return;
                }
                
                _callServiceCommand = value;
                OnPropertyChanged(nameof(CallServiceCommand));
            }
        }

        private string _servicePhoneNumber;
        /// <summary>
        /// The city whose number is displayed. It stays null until the lookup finds a city, and
        /// until then the call command does nothing.
        /// </summary>
        private Model.City _shownCity;

        public string ServicePhoneNumber
        {
            get => _servicePhoneNumber;
            set
            {
                if (string.Equals(_servicePhoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                
                _servicePhoneNumber = value;
                OnPropertyChanged(nameof(ServicePhoneNumber));
            }
        }

        private bool _isCitySet;
        public bool IsCitySet
        {
            get => _isCitySet;
            set
            {
                if (_isCitySet == value)
                {
                    return;
                }
                
                _isCitySet = value;
                OnPropertyChanged(nameof(IsCitySet));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public MessagePageViewModel(string message)
        {
            Message = message;
            CallServiceCommand = new Command(CallService);
            // Fire-and-forget. The constructor returns before the city is known.
            ShowPhoneNumberIfExistAsync();
        }
        
        private async void ShowPhoneNumberIfExistAsync()
        {
            var city = Core.Singletone<TaxiSession>.Instance.CurrentCity;
            if (city == null)
            {
                // City 1 is the fallback. If it is not found either, IsCitySet stays false and no
                // number is shown.
                city = await Core.Singletone<UserDataManager>.Instance.GetCityById(1);
                if (city == null)
                {
                    return;
                }
            }

            // The number is assigned before IsCitySet turns true, so bindings that depend on the
            // flag already see the number.
            ServicePhoneNumber = city.Phone;
            _shownCity = city;
            IsCitySet = true;
        }

        private void CallService()
        {
            // Dials the city whose number is shown.
            var city = _shownCity;
            if (city == null)
            {
                return;
            }

            PCLPhoneDialer.DialNumber(city.Phonecode);
        }
    }
}
