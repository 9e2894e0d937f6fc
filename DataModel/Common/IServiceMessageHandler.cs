/*
 * Exposes a concurrent queue of incoming messages and a concurrent Guid-keyed map of awaited
 * messages.
 */
using DataModel.Data;
using System;
using System.Collections.Concurrent;

namespace DataModel.Common
{
    public interface IServiceMessageHandler
    {
        ConcurrentQueue<ServiceMessage> Incoming { get; set; }
        ConcurrentDictionary<Guid, ServiceMessage> Awaiting { get; set; }
    }
}
