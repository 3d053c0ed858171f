/*
 * Events that the route view model sends to its view through MessagingCenter: add a row for an
 * address, remove the row at an index, or show an alert message.
 */
namespace Taxi.Presentation.Price
{
    public class CalculateRouteViewEvent
    {
        public class AddAddressPointView : CalculateRouteViewEvent
        {
            public AddressViewModel Data { get; set; }
        }

        public class RemoveAddressPointView : CalculateRouteViewEvent
        {
            public int Index { get; set; }
        }

        public class ShowAlert : CalculateRouteViewEvent
        {
            public string Message { get; set; }
        }
    }
}
