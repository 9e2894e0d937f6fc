/*
 * Holds the live value of a YP address as a list of 16-bit words and converts between that list
 * and a hex text of four digits per word. It also reads or writes the list as a single number in
 * one of several formats. SetCarsValue fills the list from text, GetValue and SetValue interpret
 * and store numbers with optional half-swapping, and Update takes values from another instance.
 * SetValue and Update raise OnValueChanged, while SetCarsValue only sets the Changed flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class YPAddressValue : Base
    {
        [DataMember]
        public YPAddress Address { get; set; }
        [DataMember]
        public List<int> Values { get; set; }
        [DataMember]
        public DateTime Time { get; set; }

        public int RefreshInterval { get; set; }

        public string CarsValue { get; set; }

        public bool Changed { get; set; }
        public bool Updated { get; set; }

        public event ValueChanged OnValueChanged;

        /// <summary>
        /// RefreshInterval defaults to 2000, and CarsValue starts empty, so the first SetCarsValue
        /// call with non-empty text always counts as a change.
        /// </summary>
        public YPAddressValue()
            : base()
        {
            Values = new List<int>();
            CarsValue = "";
            Changed = false;
            Updated = false;
            RefreshInterval = 2000;
        }

        public YPAddressValue(YPAddress address)
            : this()
        {
            Address = address;
        }

        /// <summary>
        /// With no address, SetValue finds the list empty and stores the value as its single
        /// element.
        /// </summary>
        public YPAddressValue(int defaultValue)
            : this()
        {
            SetValue(defaultValue);
        }

        public YPAddressValue(YPAddress address, int defaultValue)
            : this(address)
        {
            SetValue(defaultValue);
        }

        /// <summary>
        /// Takes the other instance's list object itself rather than a copy, so later changes to
        /// either list show in both. Changed and CarsValue are left untouched.
        /// </summary>
        public void Update(YPAddressValue value)
        {
            Values = value.Values;
            Time = value.Time;
            Updated = true;
            NotifyValueChanged();
        }

        /// <summary>
        /// Values becomes null rather than empty. GetValue then returns 0, and SetValue recreates
        /// the list.
        /// </summary>
        public void Clear()
        {
            CarsValue = string.Empty;
            Values = null;
            Updated = false;
            Changed = false;
        }

        /// <summary>
        /// Returns 0 when there are no values. A single word is read according to format; with two
        /// or more words, the first two are combined and any later words are ignored.
        /// </summary>
        public long GetValue(int format = BaseAddress.BaseTypeWord, bool swapMsbLsb = false)
        {
            if (Values == null || Values.Count == 0)
                return 0;

            if (Values.Count == 1)
            {
                // By default the word is treated as an unsigned byte; format 2 reads it as signed
                // 16-bit and format 3 as unsigned 16-bit. For example, 0xFF80 gives 128, -128 or
                // 65408.
                long returnValue = (Byte)Values[0];

                if (format == 2)
                    returnValue = (short)Values[0];
                if (format == 3)
                    returnValue = (ushort)Values[0];

                if (swapMsbLsb)
                    returnValue = SwapMsbLsb(returnValue, format);

                return returnValue;
            }
            else
            {
                long returnValue = 0;

                // Format 4 joins the first word as the high half and the second as the low half
                // into a signed 32-bit value, and format 5 into an unsigned one. For example,
                // 0x0001 and 0x0002 give 65538. Other formats leave 0.
                if (format == 4)
                    returnValue = (Values[0] << 16) + Values[1];
                if (format == 5)
                    returnValue = (uint)((Values[0] << 16) + Values[1]);

                if (swapMsbLsb)
                    returnValue = SwapMsbLsb(returnValue, format);

                return returnValue;
            }
        }

        /// <summary>
        /// Swaps the high and low halves of the value's lowest 2×bits bits and drops anything above
        /// them: nibbles for 8-bit formats, bytes for formats 2 and 3, and words for formats 4 and
        /// 5. For example, 0x1234 with format 3 gives 0x3412, and 0xAB with format 1 gives 0xBA.
        /// </summary>
        private long SwapMsbLsb(long value, int format)
        {
            //default 8 bit
            int bits = 8 / 2;
            int bitMask = (int)Math.Pow(2, bits) - 1;
            //YP 16 bit
            if (format == 2 || format == 3)
            {
                bits = 16 / 2;
                bitMask = (int)Math.Pow(2, bits) - 1;
            }
            //YP 32 bit
            if (format == 4 || format == 5)
            {
                bits = 32 / 2;
                bitMask = (int)Math.Pow(2, bits) - 1;
            }

            long tmpInt32 = value;
            long tmpInt32Hi = tmpInt32 >> bits;
            tmpInt32Hi = tmpInt32Hi & bitMask;
            return ((tmpInt32 & bitMask) << bits | tmpInt32Hi);
        }

        /// <summary>
        /// The current list length decides the layout. An empty list stores the value as one
        /// element, without swapping. A single element stores it with the address's swap applied if
        /// that is set. Two or more elements split it across the first two words. The method always
        /// returns true.
        /// </summary>
        public bool SetValue(long value)
        {
            if (Values == null || Values.Count == 0)
            {
                // init
                if (Values == null)
                    Values = new List<int>();
                Values.Add((int)value);
            }
            //waarde 1 getal?
            else if (Values.Count == 1)
            {
                if (Address != null && Address.SwapMsbLsb)
                {
                    Values[0] = (int)SwapMsbLsb(value, Address.Format);
                }
                else
                    Values[0] = (int)value;
            }
            //waarde 4 getallen
            else
            {
                long tmp = value;

                if (Address != null && Address.SwapMsbLsb)
                {
                    tmp = SwapMsbLsb(tmp, Address.Format);
                }

                // The low 16 bits go to the second word, and the value shifted right by 16 goes to
                // the first. For example, 0x00010002 stores 1 and 2.
                Values[1] = (int)(tmp & (0x0000ffff));
                Values[0] = (int)tmp >> 16;
            }

            NotifyValueChanged();
            return true;
        }

        /// <summary>
        /// The text must hold exactly four hex characters per unit of Address.Length, so Length 2
        /// needs 8 characters, and a wrong length returns false without touching Changed. Identical
        /// text leaves Values and Time as they are. Any change rebuilds the whole list: "00FF1234"
        /// gives 255 and 4660, and an "N.A." group is stored as 0.
        /// </summary>
        public bool SetCarsValue(string value)
        {
            // is de lengte correct?
            if (value.Length != Address.Length * 4)
            {
                return false;
            }
            //kijk of de waarde veranderd is
            bool changed = !CarsValue.Equals(value);
            if (changed)
            {
                //waarde kan gezet worden
                CarsValue = value;
                Time = DateTime.Now;
                // maak de lijst aan
                if (Values == null)
                    Values = new List<int>();
                if (Values != null)
                    Values.Clear();
                for (int i = 0; i < Address.Length * 4; i += 4)
                {
                    var subString = CarsValue.Substring(i, 4);
                    var valueInt = 0;
                    if (!subString.Equals("N.A."))
                        valueInt = int.Parse(subString, System.Globalization.NumberStyles.HexNumber);
                    Values.Add(valueInt);
                }
            }
            // Changed mirrors this call's result, so an unchanged reading clears a flag set by an
            // earlier call.
            Changed = changed;
            return changed;
        }

        /// <summary>
        /// Each word prints as at least four uppercase hex digits, of which only the last four are
        /// kept, so -1 becomes FFFF. An empty or null list gives "0000".
        /// </summary>
        private string GetCarsValue()
        {
            if (Values == null || Values.Count == 0)
                return "0000";
            string result = "";
            foreach (var i in Values)
            {
                var newString = i.ToString("X4");

                if (newString.Length > 4)
                    newString = newString.Substring(newString.Length - 4);
                result += newString;
            }
            return result;
        }

        /// <summary>
        /// Two values are equal when their address text and hex word strings match, so time and
        /// flags are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is YPAddressValue)
            {
                return (obj as YPAddressValue).ToString().Equals(ToString());
            }
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return string.Format("[{0} : {1}]", Address, GetCarsValue());
        }

        public delegate void ValueChanged();

        /// <summary>
        /// The event is raised only when a handler is attached, and handlers run synchronously on
        /// the caller's thread.
        /// </summary>
        private void NotifyValueChanged()
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        }
    }
}
