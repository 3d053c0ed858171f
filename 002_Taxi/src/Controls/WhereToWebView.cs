/*
 * Adds one callback slot to HybridWebView for a finish address. RegisterOnFinishAddressSelected
 * stores a single Action, replacing any earlier one. InvokeOnFinishAddressSelected passes a string
 * to that Action and does nothing when none is registered.
 */
using System;
using Taxi.Controls.Abstract;
using Xamarin.Forms;

namespace Taxi.Controls
{
	public class WhereToWebView : HybridWebView
    {
        /// <summary>
        /// The handler name and the JavaScript function signature must use the same identifier.
        /// </summary>
        public const string OnFinishAddressSelectedHandlerName = "onFinishAddressSelectedCSharp";
        public const string OnFinishAddressSelectedFunction = "function onFinishAddressSelectedCSharp(data)";

        private Action<string> _onFinishAddressSelected;

        public void RegisterOnFinishAddressSelected(Action<string> onFinishAddressSelected)
        {
            _onFinishAddressSelected = onFinishAddressSelected;
        }

		public void InvokeOnFinishAddressSelected(string finishAddress)
		{
			_onFinishAddressSelected?.Invoke(finishAddress);
		}
    }
}
