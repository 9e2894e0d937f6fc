using System;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    /// <summary>
    /// Root of the model and of the service messages: every object has its own id.
    /// </summary>
    [DataContract]
    public class Base : IBase
    {
        [DataMember]
        public Guid ID { get; set; }

        public Base()
        {
            // Every new instance gets its own Guid. A deserialized ID replaces it when present.
            ID = Guid.NewGuid();
        }
    }
}
