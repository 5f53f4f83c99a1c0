// Stand-in for System.Windows.Interactivity (Blend SDK, not served by any registry): the triggers and
// actions Caliburn.Micro.Platform 2.0.2 uses at run time for cal:Message.Attach and its conventions.
// Only the types and members Caliburn references: IAttachedObject, TriggerBase with its Actions,
// EventTrigger (EventName), TriggerAction / TriggerAction<T> (AssociatedObject, OnAttached,
// OnDetaching, Invoke), the collections, Interaction.GetTriggers and the two attributes Caliburn puts
// on ActionMessage.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace System.Windows.Interactivity
{
    /// <summary>An object that is attached to one dependency object at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// A collection whose items are attached to the object the collection is attached to: items added
    /// while it is attached are attached, removed items are detached.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _attached = new List<T>();

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The collection is already attached to another element.");

            AssociatedObject = dependencyObject;
            SyncItems();
        }

        public void Detach()
        {
            foreach (var item in _attached)
                item.Detach();
            _attached.Clear();
            AssociatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncItems();
        }

        private void SyncItems()
        {
            foreach (var item in _attached.Where(i => !Contains(i)).ToList())
            {
                item.Detach();
                _attached.Remove(item);
            }

            if (AssociatedObject == null)
                return;

            foreach (var item in this.Where(i => !_attached.Contains(i)).ToList())
            {
                _attached.Add(item);
                item.Attach(AssociatedObject);
            }
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>
    /// Something an element raises (see EventTrigger) that invokes its actions. The actions are
    /// attached to the same element as the trigger.
    /// </summary>
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata(null));

        internal TriggerBase()
        {
            // Held in a dependency property so that the actions share the element's inheritance
            // context (data context, bindings on Caliburn's parameters).
            SetValue(ActionsProperty, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The trigger is already attached to another element.");

            AssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            Actions.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions.ToList())
                action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>Invokes its actions, with the event args as parameter, whenever the element raises the
    /// event named by EventName (a CLR event; routed events of WPF elements are CLR events too).</summary>
    public class EventTrigger : TriggerBase
    {
        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);

        private string _eventName;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
        }

        public string EventName
        {
            get { return _eventName; }
            set
            {
                Unhook();
                _eventName = value;
                Hook();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook();
        }

        protected override void OnDetaching()
        {
            Unhook();
            base.OnDetaching();
        }

        private void Hook()
        {
            var source = AssociatedObject;
            if (source == null || string.IsNullOrEmpty(_eventName))
                return;

            var eventInfo = source.GetType().GetEvent(_eventName);
            if (eventInfo == null)
                throw new ArgumentException("The event '" + _eventName + "' was not found on " + source.GetType().Name + ".");

            // (object sender, EventArgs e) binds to every handler type whose args are a class.
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
            eventInfo.AddEventHandler(source, _handler);
            _event = eventInfo;
        }

        private void Unhook()
        {
            if (_event != null && AssociatedObject != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    /// <summary>Something done when a trigger fires, attached to the trigger's element.</summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        private readonly Type _associatedType;

        internal TriggerAction(Type associatedType)
        {
            _associatedType = associatedType;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The action is already attached to another element.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The action cannot be attached to " + dependencyObject.GetType().Name + ".");

            AssociatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        public new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public static partial class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>The triggers of an element, created and attached to it on first use.</summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }
    }

    /// <summary>The trigger a tool creates for an action on an element of the given type, e.g. an
    /// EventTrigger for the event named by the parameter.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DefaultTriggerAttribute : Attribute
    {
        public DefaultTriggerAttribute(Type targetType, Type triggerType, object parameter)
        {
        }
    }

    /// <summary>The element type an action or behaviour can be attached to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeConstraintAttribute : Attribute
    {
        public TypeConstraintAttribute(Type constraint)
        {
        }
    }
}
