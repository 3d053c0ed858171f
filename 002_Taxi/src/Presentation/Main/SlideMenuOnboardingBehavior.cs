/*
 * Runs a repeating bounce on a slide-up menu view as a hint that it can be opened. When the
 * attached view's binding context arrives, the behavior exposes Start and Stop commands. Start
 * launches a background loop that about every five seconds asks the main thread to bounce the menu
 * while it is hidden. Stop, or detaching the behavior, cancels that loop through a shared
 * cancellation source.
 */
using System;
using PropertyChanged;
using SlideOverKit;
using Xamarin.Forms;

namespace Taxi.Presentation.Main
{
    [AddINotifyPropertyChangedInterface]
    public class SlideMenuOnboardingBehavior : Behavior<Layout>
    {
		#region Properties
		/// <summary>
		/// Holds the command that starts the loop; the behavior assigns it itself once a binding
		/// context exists.
		/// </summary>
		public static readonly BindableProperty StartProperty =
            BindableProperty.Create ( nameof ( Start ), typeof ( System.Windows.Input.ICommand ), typeof ( SlideMenuOnboardingBehavior ) );

        public System.Windows.Input.ICommand Start
        {
            get { return ( System.Windows.Input.ICommand )GetValue ( StartProperty ); }
            set
            {
                // Returning early on an equal value means reassigning the same command raises no
                // change notification; Stop below works the same way.
                if ( object.Equals ( this.Start, value ) )
                    return;
                SetValue ( StartProperty, value );
                this.OnPropertyChanged ( nameof ( Start ) );
            }
        }

        public static readonly BindableProperty StopProperty =
         BindableProperty.Create ( nameof ( Stop ), typeof ( System.Windows.Input.ICommand ), typeof ( SlideMenuOnboardingBehavior ) );

        public System.Windows.Input.ICommand Stop
        {
            get { return ( System.Windows.Input.ICommand )GetValue ( StopProperty ); }
            set
            {
                if ( object.Equals ( this.Stop, value ) )
                    return;
                SetValue ( StopProperty, value );
                this.OnPropertyChanged ( nameof ( Stop ) );
            }
        }

        public SlideMenuView AssociatedObject { get; set; }
        #endregion

        #region Methods
        protected override void OnAttachedTo ( BindableObject bindable )
        {
            // Using as means a view that is not a SlideMenuView leaves AssociatedObject null.
            AssociatedObject = bindable as SlideMenuView;
            bindable.BindingContextChanged += OnBindingContextChanged;
            base.OnAttachedTo ( bindable );
        }

        protected override void OnDetachingFrom ( BindableObject bindable )
        {
            // Cancelling first keeps the background loop from animating a view that is no longer
            // attached.
            StopOnboardingAnimation ( );
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom ( bindable );
        }

        /// <summary>
        /// Shared by the start, stop and loop code; a source that exists and is not cancelled marks
        /// a running loop.
        /// </summary>
        System.Threading.CancellationTokenSource _onboardingAnimationCts;
        void StartOnboardingAnimation ( )
        {
            // A live loop is already running, so a second Start does nothing; after Stop the
            // source is cancelled, so a fresh one is created.
            if ( _onboardingAnimationCts?.IsCancellationRequested == false )
                return;

            _onboardingAnimationCts = new System.Threading.CancellationTokenSource ( );
            System.Threading.Tasks.Task.Run ( async ( ) =>
            {
                // The field is reread on every pass, so Stop ends the loop; cancelling during a
                // delay makes Task.Delay throw, which also ends the task.
                while ( _onboardingAnimationCts?.IsCancellationRequested == false )
                {
					// Each pass is a 2.5 s wait, one bounce request and another 2.5 s wait, so
					// there is a bounce roughly every 5 seconds.
					await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2.5), _onboardingAnimationCts.Token);
					Device.BeginInvokeOnMainThread(() =>
					{
						// Bounces only while the menu is hidden; a null AssociatedObject yields
						// null, which is not false, so nothing runs.
						if (AssociatedObject?.IsShown == false)
							AnimateIt();
					});
					await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2.5), _onboardingAnimationCts.Token);
				}
            }, _onboardingAnimationCts.Token );
        }

        void StopOnboardingAnimation ( )
        {
            _onboardingAnimationCts?.Cancel ( false );
        }

        /// <summary>
        /// Set while a bounce runs, so requests arriving mid-animation are dropped instead of
        /// stacking up.
        /// </summary>
        bool _isAnimating = false;
		void AnimateIt()
		{
            if(_isAnimating)
                return;

            _isAnimating = true;
			Device.BeginInvokeOnMainThread(async () =>
            {
				try
				{
					// Moves up 150 units in 350 ms and back in 350 ms, about 0.7 s per bounce; the
					// finally clears the flag even if an animation throws.
					await AssociatedObject.TranslateTo(0, -150, 350, Easing.SinOut);
					await AssociatedObject.TranslateTo(0, 0, 350, Easing.SinIn);
                    AssociatedObject.TranslationY = 0;
				}
				finally
				{
					_isAnimating = false;
				}
			});
			
		}

		void OnBindingContextChanged ( object sender, EventArgs e ) => OnBindingContextChanged ( );

        protected override void OnBindingContextChanged ( )
        {
            base.OnBindingContextChanged ( );

            BindingContext = AssociatedObject.BindingContext;

            // New Start and Stop commands are created each time a non-null context arrives.
            if ( BindingContext != null )
            {
                Start = new Command ( ( ) => StartOnboardingAnimation ( ) );
                Stop = new Command ( ( ) => StopOnboardingAnimation ( ) );
            }
        }
		#endregion
	}
}
