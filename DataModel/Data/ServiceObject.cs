using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using DataModel.Common;
using Newtonsoft.Json;

namespace DataModel.Data
{
    /// <summary>
    /// The dynamic payload of a ServiceDynamicRequest/Response: named values, read and written as members or by name.
    /// </summary>
    [JsonConverter(typeof(ServiceObjectConverter))]
    public class ServiceObject : DynamicObject
    {
        [JsonExtensionData]
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public object this[string name]
        {
            // The indexer returns null for an unknown name, while a dynamic read of an unknown
            // member fails at run time.
            get { return _Values.TryGetValue(name, out var value) ? value : null; }
            set { _Values[name] = value; }
        }

        public override IEnumerable<string> GetDynamicMemberNames() => _Values.Keys;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _Values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Setting an existing name overwrites its value. There is no way to remove an entry.
            _Values[binder.Name] = value;
            return true;
        }

        /// <summary>
        /// The model type a member of that name holds (a member named after a DataModel class), else object.
        /// </summary>
        public static Type GetKnownType(string name)
        {
            // Scans the assembly on every call and matches the name exactly, case included.
            // "Alarm" gives typeof(Alarm), and an unmatched name gives object.
            var type = typeof(ServiceObject).GetTypeInfo().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == name && t.Namespace == "DataModel.Model" && !t.GetTypeInfo().IsAbstract);
            return type ?? typeof(object);
        }
    }
}
