/*
 * Keeps one CancellationTokenSource per message ID. Generate stamps a message with a source's
 * token and records the source, and Cancel later signals that token by ID and forgets it.
 */
using System;
using System.Threading;

namespace DataModel.Routing
{
    public class Memory<MessageType> where MessageType : DataModel.Model.IBase, IMessage
    {
        System.Collections.Generic.Dictionary<Guid, CancellationTokenSource> MyMemory { get; set; }

        public Memory()
        {
            MyMemory = new System.Collections.Generic.Dictionary<Guid, CancellationTokenSource>();
        }

        public T Generate<T>(T item) where T : MessageType
        {
            return Generate(item, new System.Threading.CancellationTokenSource());
        }

        /// <summary>
        /// A second Generate for the same ID overwrites the stored source without cancelling it, so
        /// Cancel reaches only the latest token.
        /// </summary>
        public T Generate<T>(T item, System.Threading.CancellationTokenSource source) where T : MessageType
        {
            try
            {
                if (!MyMemory.ContainsKey(item.ID)) MyMemory.Add(item.ID, source);
                else MyMemory[item.ID] = source;
            }
            catch { }
            item.Token = source.Token;
            return item;
        }

        public bool Cancel(Guid id)
        {
            try
            {
                // Returns false for unknown IDs and for sources already cancelled; Cleanup drops
                // entries without cancelling them.
                if (MyMemory.ContainsKey(id) && MyMemory[id] != null && !MyMemory[id].IsCancellationRequested)
                {
                    MyMemory[id].Cancel();
                    MyMemory.Remove(id);
                    return true;
                }

            }
            catch (Exception) { }
            return false;
        }

        public void Cleanup()
        {
            MyMemory.Clear();
        }
    }
}
