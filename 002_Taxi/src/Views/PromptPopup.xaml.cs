/*
 * Shows a title and editable text, and reports the result through Closed: the entry's text on OK
 * or return, null on cancel.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Taxi.Views
{
    public partial class PromptPopup : PopupPage
    {
        public event EventHandler<PromptPopupArgs> Closed;

        public PromptPopup() : this("", "") { }

        public PromptPopup(string title, string text)
        {
            InitializeComponent();

            TitleLabel.Text = title;
            TextEntry.Text = text;

            // Pressing return in the entry acts as OK.
            TextEntry.Completed += (sender, e) =>
			{
                OnOkClicked(this, new EventArgs());
            };
        }

        protected override void OnAppearing()
		{
			base.OnAppearing();
            
			// Focus is queued on the main thread so it runs after OnAppearing returns.
			Device.BeginInvokeOnMainThread(() =>
			{
				TextEntry.Focus();
			});
		}

		void OnCancelClicked(object sender, EventArgs e)
		{
			// A null result tells cancel apart from OK with empty text.
			Closed?.Invoke(this, new PromptPopupArgs(null));
		}

		void OnOkClicked(object sender, EventArgs e)
		{
			Closed?.Invoke(this, new PromptPopupArgs(TextEntry.Text));
		}
	}
}
