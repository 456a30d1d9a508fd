// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served by any registry): only Interaction.Triggers, EventTrigger and InvokeCommandAction, as the views use them.
// An EventTrigger listens to the named event of the element it is attached to and runs its actions, which call a command with the parameter or the event args.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction));

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is not FreezableCollection<EventTrigger> triggers)
            {
                triggers = new FreezableCollection<EventTrigger>();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (s, e) =>
                {
                    // In this stub only the triggers added to the collection are attached, and a
                    // removed trigger is never detached, so its handler stays on the element; the
                    // library's trigger collection detaches a trigger when it is removed.
                    foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                        trigger.Attach(obj);
                };
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger));

        public EventTrigger()
        {
            SetValue(ActionsProperty, new FreezableCollection<InvokeCommandAction>());
        }

        public string EventName { get; set; } = "Loaded";

        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty);

        internal void Attach(DependencyObject obj)
        {
            var eventInfo = obj.GetType().GetEvent(EventName)!;
            eventInfo.AddEventHandler(obj, Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, ((Action<object, EventArgs>)OnEvent).Method));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
                action.Invoke(e);
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public bool PassEventArgsToCommand { get; set; }

        internal void Invoke(EventArgs e)
        {
            var parameter = CommandParameter ?? (PassEventArgsToCommand ? e : null);
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
