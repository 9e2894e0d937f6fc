// Replacement of GalaSoft.MvvmLight.Messaging (not served by any registry): delivery by exact message type
// and token, in the order of registration, on the sender's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Register<TMessage>(object recipient, object token, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Send<TMessage>(TMessage message, object token);
        void Unregister<TMessage>(object recipient);
        void Unregister<TMessage>(object recipient, object token);
        void Unregister(object recipient);
    }

    public class Messenger : IMessenger
    {
        private class Registration
        {
            public object Recipient;
            public object Token;
            public Type MessageType;
            public Delegate Action;
        }

        /// <summary>
        /// Registrations hold strong references to recipient and action, unlike MvvmLight, which
        /// keeps them weakly, so a recipient stays registered and reachable until Unregister
        /// removes it.
        /// </summary>
        private readonly List<Registration> _Registrations = new List<Registration>();

        public static IMessenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_Registrations)
            {
                _Registrations.Add(new Registration { Recipient = recipient, Token = token, MessageType = typeof(TMessage), Action = action });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> targets;
            lock (_Registrations)
            {
                targets = _Registrations.Where(r => r.MessageType == typeof(TMessage) && Equals(r.Token, token)).ToList();
            }
            foreach (var target in targets)
            {
                ((Action<TMessage>)target.Action)(message);
            }
        }

        public void Unregister<TMessage>(object recipient)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage));
        }

        public void Unregister<TMessage>(object recipient, object token)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Token, token));
        }

        public void Unregister(object recipient)
        {
            Remove(r => r.Recipient == recipient);
        }

        private void Remove(Predicate<Registration> match)
        {
            lock (_Registrations)
            {
                _Registrations.RemoveAll(match);
            }
        }
    }
}
