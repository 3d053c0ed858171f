using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Taxi.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName, passing the event
    /// args through Converter when one is set.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private Delegate _eventHandler;
        private EventInfo _eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter Converter { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            _eventHandler = new EventHandler<EventArgs>(OnEvent)
                .GetMethodInfo().CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo.RemoveEventHandler(bindable, _eventHandler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            var parameter = Converter == null ? null : Converter.Convert(eventArgs, typeof(object), null, null);
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
