/*
 * Extends HybridWebView with handler names paired with JavaScript function headers, plus slots
 * that each hold one callback, for the device token, the user position and back-button visibility.
 * Each Register method stores its callback and replaces any earlier one. The matching Invoke
 * method calls whatever is stored at that moment. Callers must therefore register before invoking,
 * because an Invoke with nothing registered does nothing.
 */
using System;
using Taxi.Controls.Abstract;

namespace Taxi.Controls
{
    public class DeliveryWebView : HybridWebView
    {
        /// <summary>
        /// Each handler name is the function name inside the header string paired with it, so the
        /// two must be changed together.
        /// </summary>
        public const string GetDeviceTokenHandlerName = "getDeviceTokenCSharp";

        public const string GetDeviceTokenFunction = "function getDeviceTokenCSharp(data)";

        public const string GetUserPositionHandlerName = "getUserPositionCSharp";

        public const string GetUserPositionFunction = "function getUserPositionCSharp(data)";

        public const string ShowBackButtonHandlerName = "showBackButtonCSharp";

        public const string ShowBackButtonFunction = "function showBackButtonCSharp(data)";

        public const string OpenSystemBrowserHandlerName = "openSystemBrowserCSharp";

        public const string OpenSystemBrowserFunction = "function openSystemBrowserCSharp(data)";

        /// <summary>
        /// Only one callback per slot; registering again overwrites rather than adds.
        /// </summary>
        private Action _getDeviceToken;

        private Action _getUserPosition;

        private Action<bool> _showBackButton;

        public void RegisterGetDeviceToken(Action getDeviceToken)
        {
            _getDeviceToken = getDeviceToken;
        }

        public void InvokeGetDeviceToken()
        {
            _getDeviceToken?.Invoke();
        }

        public void RegisterGetUserPosition(Action getUserPosition)
        {
            _getUserPosition = getUserPosition;
        }

        public void InvokeGetUserPosition()
        {
            _getUserPosition?.Invoke();
        }

        public void InvokeShowBackButton(bool show)
        {
            // Passes the flag through unchanged; with no action registered the call is dropped.
            _showBackButton?.Invoke(show);
        }

        public void RegisterShowBackButtonAction(Action<bool> action)
        {
            _showBackButton = action;
        }
    }
}
