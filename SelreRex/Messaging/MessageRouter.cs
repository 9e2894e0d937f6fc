/*
 * Records which child ids hang under which master id, keyed by a type tag plus the master, and
 * walks those links upward to find the nearest master registered under a given type.
 */
using System;
using System.Collections.Generic;

namespace SelreRex.Messaging
{
    public class MessageRouter
    {
        private Dictionary<KeyValuePair<Type, Guid>, List<Guid>> Connections { get; set; }

        public MessageRouter()
        {
            Connections = new Dictionary<KeyValuePair<Type, Guid>, List<Guid>>();                
        }

        /// <summary>
        /// A child already listed under the same type and master is not added twice.
        /// </summary>
        public void AddChild<T>(Guid master, Guid child)
        {
            var key = new KeyValuePair<Type, Guid>(typeof(T), master);
            if (!Connections.ContainsKey(key)) Connections.Add(key, new List<Guid>());
            if (Connections.ContainsKey(key) && !Connections[key].Contains(child)) Connections[key].Add(child);
        }

        /// <summary>
        /// A link under type T returns its master at once; otherwise the search repeats from the
        /// master of the last link holding the child, e.g. AddChild&lt;A&gt;(m1, c) and
        /// AddChild&lt;B&gt;(m2, m1) make GetMaster&lt;B&gt;(c) go c to m1 to m2. Guid.Empty if no
        /// list holds the child.
        /// </summary>
        public Guid GetMaster<T>(Guid child)
        {
            var connected = new KeyValuePair<KeyValuePair<Type, Guid>, List<Guid>>();
            var isConnected = false;
            foreach (var connection in Connections)
            {
                if (connection.Value.Contains(child))
                {
                    isConnected = true;
                    connected = connection;
                    if (connection.Key.Key.Equals(typeof(T))) return connection.Key.Value;
                }
            }

            return isConnected ? GetMaster<T>(connected.Key.Value) : Guid.Empty;
        }
    }
}
