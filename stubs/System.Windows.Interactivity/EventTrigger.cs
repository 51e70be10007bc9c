// Stand-in for the Blend interactivity library's event trigger and its attached collection
// (System.Windows.Interactivity.EventTrigger, Interaction.Triggers), which no registry serves
// here. A trigger in an object's Interaction.Triggers listens to the object's event named
// EventName and invokes its Actions, handing them the event's arguments.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Invokes its actions when the associated object raises the event named EventName.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Animatable
    {
        public static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(ActionCollection), typeof(EventTrigger), new PropertyMetadata(null));

        private DependencyObject _associatedObject;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
            SetValue(ActionsProperty, new ActionCollection(this));
        }

        public string EventName { get; set; } = "Loaded";

        public ActionCollection Actions
        {
            get { return (ActionCollection)GetValue(ActionsProperty); }
        }

        internal DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        /// <summary>
        /// Listens to the object's event and attaches the actions to the object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            _event = dependencyObject.GetType().GetEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException(string.Format("{0} has no event {1}.", dependencyObject.GetType().Name, EventName));
            }
            MethodInfo onEvent = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, onEvent);
            _event.AddEventHandler(dependencyObject, _handler);
            foreach (TriggerAction action in Actions)
            {
                action.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            if (_associatedObject != null)
            {
                _event.RemoveEventHandler(_associatedObject, _handler);
                foreach (TriggerAction action in Actions)
                {
                    action.Detach();
                }
                _associatedObject = null;
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(eventArgs);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>
    /// A trigger's actions; an action added while the trigger is attached is attached at once.
    /// </summary>
    public class ActionCollection : FreezableCollection<TriggerAction>
    {
        private readonly EventTrigger _owner;

        internal ActionCollection(EventTrigger owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_owner.AssociatedObject == null)
            {
                return;
            }
            if (e.OldItems != null)
            {
                foreach (TriggerAction action in e.OldItems)
                {
                    action.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (TriggerAction action in e.NewItems)
                {
                    action.Attach(_owner.AssociatedObject);
                }
            }
        }
    }

    /// <summary>
    /// An object's triggers; each trigger added is attached to the object.
    /// </summary>
    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject _owner;

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (EventTrigger trigger in e.OldItems)
                {
                    trigger.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (EventTrigger trigger in e.NewItems)
                {
                    trigger.Attach(_owner);
                }
            }
        }
    }

    /// <summary>
    /// Holds the Triggers attached to an object (Interaction.Triggers in XAML).
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
