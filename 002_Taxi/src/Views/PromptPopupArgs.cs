/*
 * Event data holding one read-only text value set by the constructor.
 */
using System;
using Xamarin.Forms;

namespace Taxi.Views
{
	public class PromptPopupArgs : EventArgs
	{
		public PromptPopupArgs(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}
