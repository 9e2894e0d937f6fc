/*
 * Contract for messages whose Data and PayLoad are dynamically typed.
 */
using System;

namespace DataModel.Data
{
    public interface IServiceDynamicMessage
    {
        ServiceMessage Create(Action<dynamic> func);
        dynamic Data { get; set; }
        dynamic PayLoad { get; set; }
    }
}
