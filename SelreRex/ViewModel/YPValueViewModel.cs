/*
 * Holds one numeric component value and converts it between a raw address value, a scaled
 * engineering value and masked display text. A raw value arrives through SetValue or the YPValue
 * change event. It is decoded with Format and SwapMsbLsb, mapped linearly from the measured range
 * onto the engineering range into Value, and, when enabled, formatted into Text. GetValue runs the
 * reverse path. Script components that read the value before it is known are queued and get
 * RunValueScript when a value arrives; SetDefault and an address change make it unknown again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelreRex.Extensions;
using DataModel.Model;
namespace SelreRex.ViewModel
{
    public class YPValueViewModel : YPBaseViewModel
    {
        /// <summary>
        /// When true, each recalculation also rewrites Text through UpdateDisplayValue; it comes
        /// from the constructor argument, which defaults to true.
        /// </summary>
        bool UpdateOnSetValue = false;
        /// <summary>
        /// False until a value arrives through SetValue or a 'value' property; while false, script
        /// readers are queued in CallWhenValueKnown.
        /// </summary>
        bool ValueKnown = false;
        public virtual int Min { get; set; }
        public virtual int Max { get; set; }
        public virtual double Value { get; set; }
        /// <summary>
        /// Format and SwapMsbLsb are handed to YPAddressValue.GetValue whenever a raw value is
        /// decoded, both on recalculation and when scripts read the value.
        /// </summary>
        int Format { get; set; }
        protected bool IsInverse { get; set; }
        protected virtual int BitNr { get; set; }
        /// <summary>
        /// The two measured/engineering pairs define the linear scaling line; a zero measured or
        /// engineering span switches scaling off in that direction.
        /// </summary>
        double MeasuredValue1 { get; set; }
        double MeasuredValue2 { get; set; }
        double EngineeringValue1 { get; set; }
        double EngineeringValue2 { get; set; }
        private bool SwapMsbLsb { get; set; }
        /// <summary>
        /// Display mask: each '#' or '*' stands for a digit, and any other character splits integer
        /// digits from decimal digits.
        /// </summary>
        string Masker { get; set; }
        /// <summary>
        /// Script components that asked for this value while it was unknown; RunValueScript is
        /// called on each when a value arrives.
        /// </summary>
        Queue<IScriptComponent> CallWhenValueKnown { get; set; }
        public YPValueViewModel(bool updateOnSet = true)
            : base()
        {
            MeasuredValue1 = 0;
            MeasuredValue2 = 0;
            EngineeringValue1 = 0;
            EngineeringValue2 = 0;
            SwapMsbLsb = false;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            CallWhenValueKnown = new Queue<IScriptComponent>();
            if (IsInDesignMode)
            {
                Value = 500;
            }
        }
        public override bool SetProperty(string name, string value)
        {
            // Checked before delegating so that a value loaded from stored properties counts as
            // known without a SetValue call.
            if(name.ToLower()=="value")
            {
                ValueKnown = true;
            }
            // The base class gets first pick; the local keys apply only to names it rejects,
            // unknown names return false, and malformed numbers make int.Parse or double.Parse
            // throw.
            if (!base.SetProperty(name, value))
            {
                switch (name.ToLower())
                {
                    case "min":
                        Min = int.Parse(value);
                        break;
                    case "max":
                        Max = int.Parse(value);
                        break;
                    case "inverse":
                        IsInverse = value.Parse();
                        break;
                    case "swapmsblsb":
                        SwapMsbLsb = value.Parse();
                        break;
                    case "bitnr":
                        BitNr = int.Parse(value);
                        break;
                    case "measuredvalue1":
                        MeasuredValue1 = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "measuredvalue2":
                        MeasuredValue2 = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "engineeringvalue1":
                        EngineeringValue1 = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "engineeringvalue2":
                        EngineeringValue2 = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "mask":
                        Masker = value;
                        break;
                    case "format":
                        Format= int.Parse(value);
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }
        public override object GetPropertyValue(string propertyName)
        {
            // Mirrors the SetProperty keys, plus 'value', which returns the scaled engineering
            // Value rather than the raw one.
            switch (propertyName.ToLower())
            {
                case "min":
                    return Min;
                case "max":
                    return Max;
                case "bitnr":
                    return BitNr;
                case "inverse":
                    return IsInverse;
                case "swapmsblsb":
                    return SwapMsbLsb;
                case "value":
                    return Value;
                case "measuredvalue1":
                    return MeasuredValue1;
                case "measuredvalue2":
                    return MeasuredValue2;
                case "engineeringvalue1":
                    return EngineeringValue1;
                case "engineeringvalue2":
                    return EngineeringValue2;
                case "mask":
                    return Masker;
                case "format":
                    return Format;
                default:
                    return base.GetPropertyValue(propertyName);
            }
       }
        /// <summary>
        /// Set value
        /// </summary>
        /// <param name="newValue">new value</param>
        public void SetValue(int newValue)
        {
            if (!HasValue)
            {
                YPValue = new YPAddressValue();
            }
            YPValue.SetValue((long)newValue);
            // Routes through the YPAddressValue overload so the change handler is rewired, Value
            // is recalculated and queued scripts can run.
            SetValue(YPValue, true);
        }
        public virtual void SetDefault()
        {
            if (HasValue)
            {
                // Zeroing runs the full SetValue path, which may run queued scripts, before the
                // stored properties and the base address are restored.
                SetValue(0);
            }
            //Update the properties
            SetProperties(ComponentData);
            Address = ComponentData.BaseAddress;
            // Cleared last, after the SetValue above set it, so the next arriving value counts as
            // new and reruns the queued scripts.
            ValueKnown = false;
        }
        /// <summary>
        /// Set the value of the item
        /// </summary>
        /// <param name="item">YPAddressValue</param>
        /// <param name="update">Update based on value</param>
        public override void SetValue(YPAddressValue item, bool update = false)
        {
            // The handler is moved from the old holder to the new one so only the current holder's
            // changes recalculate Value.
            if(YPValue!=null)
                YPValue.OnValueChanged-=YPValue_OnValueChanged;
            base.SetValue(item);
            if(YPValue!=null)
                YPValue.OnValueChanged+=YPValue_OnValueChanged;
            UpdateValue();
            // The queue is iterated, not emptied, so the same callers run again after every later
            // unknown-to-known transition.
            if(!ValueKnown)
            {
                ValueKnown = true;
                foreach(var  component in CallWhenValueKnown)
                {
                    component.RunValueScript();
                }
            }
        }
        void UpdateValue()
        {
            // The holder's raw value, decoded with Format and SwapMsbLsb, is scaled into
            // engineering units before being stored in Value.
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
            {
                UpdateDisplayValue();
            }
        }
        void YPValue_OnValueChanged()
        {
            UpdateValue();
        }
        public override void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
            }
            else
            {
                base.SetComponentValue(componentName, value);
            }
        }
        public override double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                // Contains keeps each caller queued at most once, however often it reads the value
                // before it is known.
                if(!ValueKnown && !CallWhenValueKnown.Contains(caller))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }
                // Returns the raw value rebuilt from Value, not Value itself: with measured
                // 0..4095, engineering 0..100, Min 0 and Max 100, a Value of 50 becomes raw 2047
                // before decoding.
                return GetValue().GetValue(Format, SwapMsbLsb);
            }
            return base.GetComponentValue(targetName,caller);
        }
        /// <summary>
        /// Update Display value
        /// </summary>
        public void UpdateDisplayValue()
        {
            // These component types keep their own Text; every other type shows the masked Value.
            switch(Type)
            {
                case "YPRadioButton":
                case "YPCheckBox":
                case "YPTextLabel":
                case "YPComboBox":
                case "YPButton":
                    break;
                default:
                    Text = GetDisplayValue(Value);
                    break;
            }
       }
        public override YPAddressValue GetValue()
        {
            var value=  GetUncalculatedValue(Value);
            var result = base.GetValue();
            // The double-to-int cast truncates toward zero, so an unscaled Value of 12.7 is stored
            // as 12 and -12.7 as -12.
            result.SetValue((long)(int)value);
            return result;
        }
        /// <summary>
        /// Counts mask digits before and after the separator, which is the last non-digit character
        /// seen: '###.##' gives 3, 2 and '.', and an empty mask gives 0, 0 and '.'.
        /// </summary>
        void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool isMask = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
                return;
            foreach (char c in Masker)
            {
                if (c == '#' || c=='*')
                {
                    if (isMask)
                    {
                        secCount++;
                    }
                    else
                    {
                        preCount++;
                    }
                }
                else
                {
                    seperator = c;
                    isMask = true;
                }
            }
        }
        string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return string.Format("{0}", value);
            }
            int preCount;
            int secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            
            // With no decimal digits the value is only zero-padded: mask '###' shows 7 as '007'.
            if(secCount==0)
                return string.Format("{0" + GetZeros(preCount) + "}", value);

            // Value is treated as fixed point with secCount decimals: mask '###.##' and value
            // -1234 give dValue -12.34, sign '-', firstPart 12, secPart 34 and the text '-012.34'.
            var div = Math.Pow(10, secCount);

            var dValue = value/div;
            bool isMin = dValue < 0;
            if (dValue < 0)
            {
                dValue = dValue * -1;
            }
            var firstPart = Math.Floor(dValue);
            var secPart = Math.Floor(Math.Abs(value) - firstPart * div);

            return (isMin ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", firstPart, seperator, secPart);
        }
        string GetZeros(int count)
        {
            if (count == 0)
                return "";
            string s=":";
            for (int i = 0; i < count; i++)
            {
                s += "0";
            }
            return s;
        }

        public string StripString(string value)
        {
            // Keeps only digits and '-', so ' 1,234 V' becomes '1234'.
            return new string((from i in value where char.IsDigit(i) || i == '-' select i).ToArray());
        }

        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue = 0;
                return false;
            }
            int preCount;
            int secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            
            // Reverses GetDisplayValue: with mask '###.##', '-012.34' splits into '-012' and '34',
            // which are rejoined around the current culture's decimal separator and parsed; parts
            // after the second are ignored.
            var strings = value.Split(seperator);

            bool retValue = double.TryParse(strings.Length > 1 ? 
                string.Format("{0}{1}{2}", StripString(strings[0]),  CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(strings[1])): StripString(value), out newValue);

            // Scales back to fixed point: -12.34 becomes -1234, and '12' typed without a separator
            // becomes 1200.
            if(retValue && secCount>0)
            {
                var div = Math.Pow(10, secCount);
                newValue = newValue * div;
            }
            return retValue;
        }

        /// <summary>
        /// Get calculated value
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>Calculated value</returns>
        double GetCalculatedValue(double value)
        {
            double retValue = value;
            // Linear map from the measured pair onto the engineering pair, skipped when the
            // measured span is zero; mapping 0..4095 onto 0..100, a raw 2048 gives about 50.01.
            if(MeasuredValue2-MeasuredValue1!=0)
                retValue = EngineeringValue1 + (retValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
            return retValue;
        }
        /// <summary>
        /// Get uncalculated value
        /// </summary>
        /// <param name="Input">Input value</param>
        /// <returns>UnCalculated value</returns>
        double GetUncalculatedValue(double Input)
        {
            double retValue = Input;

            // The value is clamped to Min..Max and mapped back only when the engineering span is
            // nonzero; otherwise it passes through unclamped. Min and Max are 0 unless set, so
            // scaling needs them set to the engineering range.
            if (EngineeringValue2 - EngineeringValue1 != 0)
            {
                if (retValue > Max)
                {
                    retValue = Max;
                }
                if (retValue < Min)
                {
                    retValue = Min;
                }
                retValue = MeasuredValue1 + (retValue - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
            }
            return retValue;
        }

        /// <summary>
        /// Set component address
        /// </summary>
        /// <param name="component">Component name</param>
        /// <param name="newAddress">New address</param>
        /// <returns>True if updated</returns>
        public override bool SetComponentAddress(string component, string newAddress)
        {
            // A different address on this component makes the value unknown again, so queued
            // scripts run when the new address delivers a value; the base call runs in every case.
            if(Name.Equals(component))
            {
                if(!Address.Equals(newAddress))
                {
                    ValueKnown = false;
                }
            }
            return base.SetComponentAddress(component, newAddress);
        }
    }
}
