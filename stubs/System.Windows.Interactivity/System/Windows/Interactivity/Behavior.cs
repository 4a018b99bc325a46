// Stand-in for the Blend SDK's System.Windows.Interactivity behaviors (the package is not
// served here): a behavior is attached to one object, and OnAttached / OnDetaching run when it
// is attached to it and detached from it.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Animatable
    {
        private readonly Type mAssociatedType;
        private DependencyObject mAssociatedObject;

        internal Behavior(Type associatedType)
        {
            mAssociatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectCore => mAssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == mAssociatedObject)
                return;
            if (mAssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !mAssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"The behavior cannot be attached to a {dependencyObject.GetType()}.");
            // The Blend SDK wraps this write in WritePreamble and WritePostscript, which raises
            // Freezable change notification; this stub sets the field directly.
            mAssociatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            if (mAssociatedObject == null)
                return;
            OnDetaching();
            mAssociatedObject = null;
        }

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

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectCore;
    }
}
