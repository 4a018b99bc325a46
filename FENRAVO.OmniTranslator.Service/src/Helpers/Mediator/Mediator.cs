using System;
using System.Collections.Generic;

namespace FENRAVO.OmniTranslator.Service.Helpers.Mediator
{
    /// <summary>
    /// Implementation of the mediator pattern
    /// </summary>
    public sealed class Mediator<T>
    {
        /// <summary>
        /// Subscription class
        /// </summary>
        private class Subscribtion : IDisposable
        {
            /// <summary>
            /// Handler invoked on every Raise while this subscription stays in the owner's list.
            /// </summary>
            private readonly Action<T> mHandler;
            private readonly Mediator<T> mOwner;

            /// <summary>
            /// Adding to the list in the constructor means the subscription is live as soon as
            /// Register returns; disposing it is the only way to remove it.
            /// </summary>
            public Subscribtion(Mediator<T> owner, Action<T> handler)
            {
                mOwner = owner;
                mHandler = handler;
                lock (mOwner.mActiveSubscribtions)
                    mOwner.mActiveSubscribtions.Add(this);
            }

            public void Dispose()
            {
                lock (mOwner.mActiveSubscribtions)
                    mOwner.mActiveSubscribtions.Remove(this);
            }

            /// <summary>
            /// Runs under the owner's list lock, so a handler that registers or disposes on another
            /// thread waits until the broadcast finishes.
            /// </summary>
            public void Raise(T ev)
            {
                mHandler(ev);
            }
        }

        /// <summary>
        /// One shared instance per message type T, so senders and receivers of the same T always
        /// meet.
        /// </summary>
        public static readonly Mediator<T> Instance = new Mediator<T>();
        private readonly List<Subscribtion> mActiveSubscribtions = new List<Subscribtion>();

        private Mediator()
        {
        }

        /// <summary>
        ///     Register an action that will be invoked when <see cref="T" /> message is sent.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <returns></returns>
        public IDisposable Register(Action<T> handler)
        {
            return new Subscribtion(this, handler);
        }

        /// <summary>
        ///     Raise mediator message of type <see cref="T" />
        /// </summary>
        /// <param name="ev">The message.</param>
        public void Raise(T ev = default)
        {
            // Handlers run while the list lock is held, over a copy of the list, so a handler that
            // registers or disposes on this same thread does not break the broadcast.
            lock (mActiveSubscribtions)
                foreach (Subscribtion subscribtion in mActiveSubscribtions.ToArray())
                {
                    subscribtion.Raise(ev);
                }
        }
    }

    /// <summary>
    /// Configuration for messages
    /// </summary>
    public abstract class MediatorMessages
    {
        /// <summary>
        /// Configuration for messages
        /// </summary>
        protected MediatorMessages()
        {
        }
    }
}
