// Stand-in for the Blend interactivity library's actions (System.Windows.Interactivity
// .TriggerAction and TriggerAction<T>), which no registry serves here. An action is attached to
// the object whose trigger fires it, and is invoked each time that trigger fires.
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes.
    /// </summary>
    public abstract class TriggerAction : Animatable
    {
        /// <summary>
        /// The object the action is attached to; null while detached.
        /// </summary>
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the action to the object; an action belongs to one object at a time.
        /// </summary>
        public virtual void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null && dependencyObject != AssociatedObject)
            {
                throw new InvalidOperationException("The action is already attached to another object.");
            }
            AssociatedObject = dependencyObject;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                Invoke(parameter);
            }
        }

        /// <summary>
        /// Does the action; parameter is what the trigger passes on (for an event, its arguments).
        /// </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// An action that can be attached only to objects of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }

        public override void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject != null && !(dependencyObject is T))
            {
                throw new InvalidOperationException(string.Format("{0} can only be attached to a {1}.", GetType().Name, typeof(T).Name));
            }
            base.Attach(dependencyObject);
        }
    }
}
