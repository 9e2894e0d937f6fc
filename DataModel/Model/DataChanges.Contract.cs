/*
 * Data-contract shape of a change set: the updated items and the Guids of the deleted ones,
 * serialized to JSON through DataChangesConverter. DeletedItems starts out as an empty list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace DataModel.Model
{
	[JsonConverter(typeof(DataModel.Common.DataChangesConverter))]    
    [DataContract]
    public partial class DataChanges<T>
    {
		
		[DataMember]
        public List<T> UpdatedItems { get; set; }
		
        [DataMember]
        public List<Guid> DeletedItems { get; set; } = new List<Guid>();
    }
}
