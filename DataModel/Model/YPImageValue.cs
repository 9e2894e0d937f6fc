/*
 * A data string with an index, whose equality and hash depend on Data alone.
 */
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class YPImageValue : Base
    {
        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// Index is ignored, and any argument that is not a YPImageValue is unequal rather than
        /// falling back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is YPImageValue)
            {
                return (obj as YPImageValue).Data.Equals(this.Data);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Data.GetHashCode();
        }
        
        public YPImageValue() : base()
        {
        }
    }
}
