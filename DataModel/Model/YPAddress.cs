/*
 * An address string whose last two hex digits give the number of values it holds, plus a format
 * code and a byte-swap flag. Six-character addresses passed to SetAddress or compared through
 * Equals are padded with the current Length, so the short and full forms of one address match.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class YPAddress : Base
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int Length { get; set; }

        [DataMember]
        public int Format { get; set; }

        [DataMember]
        public bool SwapMsbLsb { get; set; }

        public YPAddress()
            : base()
        {

        }

        public enum AddressType
        {
            ReadWrite = 3
        }

        public YPAddress(string address)
            : this(address, BaseAddress.BaseTypeWord)
        {
        }

        public YPAddress(string address, int format)
            : this(address, format, false)
        {
        }

        /// <summary>
        /// Length comes from the final two characters read as hex, so "12345602" gives 2. The
        /// address must end in two valid hex characters, or int.Parse throws.
        /// </summary>
        public YPAddress(string address, int format,bool swapMsbLsb)
            : this()
        {
            Address = address;
            //calculate length
            Length = int.Parse(Address.Substring(Address.Length - 2), System.Globalization.NumberStyles.HexNumber);
            //calculate format
            Format = format;
            //swap msb/lsb
            SwapMsbLsb = swapMsbLsb;
        }

        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                var a = obj as string;
                // A six-character string gets Length appended as two uppercase hex digits before
                // the ordinal comparison, so "123456" with Length 2 becomes "12345602".
                if (a.Length == 6)
                {
                    a = string.Format("{0}{1:X2}", a, Length);
                }
                return a == Address;
            }
            if (obj is YPAddress)
            {
                return Address.Equals((obj as YPAddress).Address);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        /// <summary>
        /// Length is not recalculated here. A six-character input is padded with the existing
        /// Length, and any other input replaces Address as given.
        /// </summary>
        public void SetAddress(string newAddress)
        {
            if (newAddress.Length == 6)
            {
                Address = string.Format("{0}{1:X2}", newAddress, Length);
            }
            else
                Address = newAddress;
        }

        public override string ToString()
        {
            return Address;
        }
    }

    public static class BaseAddress
    {
        public const int BaseTypeWord = 3;
    }
}
