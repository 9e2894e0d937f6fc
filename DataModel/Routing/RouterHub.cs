using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Routing
{
    /// <summary>
    /// Holds the workers registered under one listener ID. Each worker gets a fresh random key, so
    /// adding the same worker twice stores it twice.
    /// </summary>
    public class HubCollection<MessageType> where MessageType : IMessage
    {
        ConcurrentDictionary<Guid, Worker<MessageType>> Workers;

        public HubCollection()
        {
            Workers = new ConcurrentDictionary<Guid, Worker<MessageType>>();
        }

        public HubCollection(Worker<MessageType> first) : this()
        {
            Add(first);
        }

        public HubCollection<MessageType> AddOnUpdate(Worker<MessageType> worker)
        {
            Add(worker);
            return this;
        }

        private void Add(Worker<MessageType> worker)
        {
            // The key is always new, so the update delegate is not expected to run.
            Workers.AddOrUpdate(Guid.NewGuid(), worker, (notpossible, notpossiblealso) => worker);
        }

        /// <summary>
        /// Every worker is offered the message, even after one accepts. Gives true if at least one
        /// accepted, and false when the collection is empty.
        /// </summary>
        public bool QueueMessage(MessageType message)
        {
            bool anyHandled = false;
            foreach (var worker in Workers.Values)
            {
                if (worker.QueueMessage(message))
                {
                    anyHandled = true;
                }
            }
            return anyHandled;
        }

        public bool Contains(Worker<MessageType> worker)
        {
            return Workers.Values.Where((item) => item == worker).Any();
        }

        /// <summary>
        /// Gives Guid.Empty when no entry matches, because FirstOrDefault falls back to the default
        /// Guid.
        /// </summary>
        public Guid GetID(Worker<MessageType> worker)
        {
            return Workers.Where((item) => item.Value == worker).Select((item) => item.Key).FirstOrDefault();
        }

        /// <summary>
        /// Removes one entry only, so a worker added twice stays once. An unknown worker looks up
        /// Guid.Empty and gives false.
        /// </summary>
        public bool Remove(Worker<MessageType> worker)
        {
            Worker<MessageType> removeThis;
            if (Workers.TryRemove(GetID(worker), out removeThis))
            {
                return true;
            }
            return false;
        }

        public bool IsEmpty()
        {
            return Workers.Count == 0;
        }
    }

    /// <summary>
    /// Maps listener IDs to their worker collections for a single message type.
    /// </summary>
    public class RouterHub<MessageType> where MessageType : IMessage
    {
        ConcurrentDictionary<Guid, HubCollection<MessageType>> Listeners;

        public RouterHub()
        {
            Listeners = new ConcurrentDictionary<Guid, HubCollection<MessageType>>();
        }

        public void Add(Guid id, Worker<MessageType> worker)
        {
            // A further worker under an existing ID is appended to that collection rather than
            // replacing it.
            Listeners.AddOrUpdate(id, (oldId) => new HubCollection<MessageType>(worker), (oldId, old) => old.AddOnUpdate(worker));
        }

        /// <summary>
        /// Drops every worker under the ID at once.
        /// </summary>
        public void Remove(Guid id)
        {
            HubCollection<MessageType> remove;
            Listeners.TryRemove(id, out remove);
        }

        /// <summary>
        /// Broadcasts to every listener ID, so a worker registered under two IDs is offered the
        /// message twice.
        /// </summary>
        public bool Send<T>(T msg) where T : MessageType
        {
            bool anyHandled = false;
            foreach (var listeners in Listeners.Values)
            {
                if (listeners.QueueMessage(msg))
                {
                    anyHandled = true;
                }
            }
            return anyHandled;
        }

        /// <summary>
        /// Gives false when the ID is unknown or no worker under it accepted the message.
        /// </summary>
        public bool Send<T>(T msg, Guid id) where T : MessageType
        {
            HubCollection<MessageType> hubCollection;
            if (Listeners.TryGetValue(id, out hubCollection))
            {
                if (hubCollection.QueueMessage(msg))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the first listener ID holding the worker; the enumeration order of a
        /// ConcurrentDictionary is not defined. Throws KeyNotFoundException when no listener holds
        /// it.
        /// </summary>
        public Guid FindID(Worker<MessageType> worker)
        {
            foreach (var listener in Listeners)
            {
                if (listener.Value.Contains(worker))
                {
                    return listener.Key;
                }
            }
            throw new KeyNotFoundException();
        }

        public bool Contains(Worker<MessageType> worker)
        {
            return Listeners.Values.Where((item) => item.Contains(worker)).Any();
        }

        public bool Contains(Guid id)
        {
            return Listeners.Keys.Contains(id);
        }


        /// <summary>
        /// Removes the worker from one listener ID only. The ID is dropped when its collection
        /// becomes empty, so Contains(id) and Ping stop reporting it.
        /// </summary>
        public bool Remove(Worker<MessageType> worker)
        {
            Guid id;
            try { id = FindID(worker); }
            catch (KeyNotFoundException) { return false; }
            HubCollection<MessageType> collection;
            if (Listeners.TryGetValue(id, out collection))
            {
                collection.Remove(worker);
                if (collection.IsEmpty())
                {
                    Remove(id);
                }
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Keeps one RouterHub per message type, keyed by typeof(T).
    /// </summary>
    public class Router<MessageType> where MessageType : DataModel.Routing.IMessage
    {
        ConcurrentDictionary<Type, RouterHub<MessageType>> Hubs = new ConcurrentDictionary<Type, RouterHub<MessageType>>();

        /// <summary>
        /// Registers the given worker with the generic given in the router.
        /// The worker will be addressable using the worker.ID.
        /// </summary>
        /// <typeparam name="T">Type of the message to listen to</typeparam>
        /// <param name="worker">Worker to register</param>

        public void Register<T>(Worker<MessageType> worker) where T : MessageType
        {
            Register<T>(worker, worker.ID);
        }

        /// <summary>
        /// Registers the given worker under a specific guid that if not specified will use worker.ID.
        /// </summary>
        /// <typeparam name="T">Type of messages to listen to</typeparam>
        /// <param name="worker">Worker to register</param>
        /// <param name="id">GUID to use instead of it's own</param>
        public void Register<T>(Worker<MessageType> worker, Guid id) where T : MessageType
        {
            // The key is the compile-time T, not the runtime type of later messages.
            Hubs.AddOrUpdate(typeof(T), (aType) =>
            {
                var hub = new RouterHub<MessageType>();
                hub.Add(id, worker);
                return hub;
            },
            (aType, oldInstance) =>
            {
                oldInstance.Add(id, worker);
                return oldInstance;
            });
        }

        /// <summary>
        /// Try to remove the worker from any registrations.
        /// Time consuming because it has to check all message types and complexity will rise with both messages and workers.
        /// If worker is not present nothing will happen.
        /// </summary>
        /// <param name="worker"></param>
        public void Unregister(Worker<MessageType> worker)
        {
            // ToList takes a snapshot before removing. Each hub removes the worker from only one
            // of its listener IDs per call.
            foreach (var hub in Hubs.Values.Where(hub => hub.Contains(worker)).ToList())
            {
                hub.Remove(worker);
            }
        }

        public void Unregister<T>(Worker<MessageType> worker) where T : MessageType
        {
            RouterHub<MessageType> hub;
            if (Hubs.TryGetValue(typeof(T), out hub))
            {
                hub.Remove(worker);
            }
        }

        /// <summary>
        /// Check wether or not the given ID is registered to listen to this type of message.
        /// Can only be used of the ID's used for registration has not changed.
        /// </summary>
        /// <typeparam name="T">The type of the message</typeparam>
        /// <param name="id">GUID to be checked</param>
        /// <returns>if registered to receive the specified message</returns>
        public bool Ping<T>(Guid id)
        {
            RouterHub<MessageType> hub;
            return Hubs.TryGetValue(typeof(T), out hub) && hub.Contains(id);
        }


        /// <summary>
        /// Sends the message to anyone listening for the message type MessageType.
        /// It will be sent directly to the recipients queue's, so many are able to act on the message at the same time.
        /// This method will return false if no recipient accepted the message.
        /// </summary>
        /// <typeparam name="T">MessageType internal derrivable link</typeparam>
        /// <param name="message">Message to send of MessageType</param>
        /// <returns>if the sending completed</returns>

        public bool Send<T>(T message) where T : MessageType
        {
            RouterHub<MessageType> hub;

            // Routing matches typeof(T) exactly, with no inheritance. A message sent through a
            // base-type variable reaches only workers registered for that base type.
            if (Hubs.TryGetValue(typeof(T), out hub) && hub.Send(message))
            {

                return true;
            }
            return false;
        }


        public bool Send<T>(T message, Guid id) where T : MessageType
        {
            RouterHub<MessageType> hub;
            if (Hubs.TryGetValue(typeof(T), out hub) && hub.Send(message, id))
            {
                return true;
            }
            return false;
        }

        private Type FindType(object anItem)
        {
            return anItem.GetType();
        }
    }
}
