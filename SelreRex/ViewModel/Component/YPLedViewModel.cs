/*
 * Drives one display component on a station screen. A raw YPAddressValue is scaled linearly into
 * Value, formatted through a digit mask into Text, and used to pick the current reference (an
 * image, color or text) or to start and stop an animation timer. Settings arrive as string
 * key/value pairs through SetProperty, either from the component data at SetComponent or from
 * scripts. Lua scripts run through a per-instance interpreter. Lookups by component name climb the
 * ParentComponent chain. SetComponent must run before members that read ComponentData or
 * ScreenData. Components that read this value before it is known are queued and have their
 * OnGetValue script run when the first value arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    public class YPLedViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        /// <summary>
        /// Used only for the YPAnimate type: it records whether the animation timer is running and
        /// is compared against bit 0 of each incoming value in UpdateOnValue.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Timer period in milliseconds for YPAnimate. It is copied into the timer only when the
        /// timer is first created, and only if it is above zero. A later change has no effect on an
        /// existing timer.
        /// </summary>
        public int Interval { get; set; }
        #region Font
        private string _Font;

        public string Font
        {
            get { return _Font; }
            set
            {
                Set(ref _Font, value);
            }
        }

        /// <summary>
        /// A plain bool, set from the "font.bold" property rather than from a weight value.
        /// </summary>
        private bool _FontWeight;

        public bool FontWeight
        {
            get { return _FontWeight; }
            set
            {
                Set(ref _FontWeight, value);
            }
        }

        private double _FontSize;

        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                Set(ref _FontSize, value);
            }
        }

        /// <summary>
        /// Integer alignment code, set from either the "alignment" or the "textalignment" key.
        /// </summary>
        private int _TextAlignment;

        public int TextAlignment
        {
            get { return _TextAlignment; }
            set
            {
                Set(ref _TextAlignment, value);
            }
        }



        private string _FontColor;

        public string FontColor
        {
            get { return _FontColor; }
            set
            {
                Set(ref _FontColor, value);
            }
        }
        #endregion

        public Guid ChildAddress { get; set; }
        /// <summary>
        /// Returns Guid.Empty until SetComponent has supplied the component data.
        /// </summary>
        public Guid ComponentID
        {
            get
            {
                if (ComponentData != null)
                {
                    return ComponentData.ID;
                }
                return Guid.Empty;
            }
        }
        
        /// <summary>
        /// Each component owns its interpreter. RunScript passes this instance in so that scripts
        /// can call back into the members below.
        /// </summary>
        private readonly LuaInterpreter luaInterpreter = new LuaInterpreter();
        protected YPReference _CurrentReference;

        /// <summary>
        /// updateOnSet decides whether each raw value update also refreshes Text right away. This
        /// includes updates raised by the address value's own change event. In design mode, sample
        /// data is filled in so that a designer has a value, a color and an image to show.
        /// </summary>
        public YPLedViewModel(bool updateOnSet = true)
        {
            Enabled = false;
            IsEnabled = true;
            TimerDisabled = false;
            DefaultSet = false;
            DefaultValue = 0;
            MeasuredValue1 = 0d;
            MeasuredValue2 = 0d;
            EngineeringValue1 = 0d;
            EngineeringValue2 = 0d;
            SwapMsbLsb = false;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            CallWhenValueKnown = new Queue<IScriptComponent>();
            if (IsInDesignMode)
            {
                Value = 500d;
                // A color reference gives CurrentColor something to return in the designer.
                SetCurrent(new YPColorReference { Color = "#FFFF00" });
                CurrentImage = new YPImageViewModel();
            }
        }

        /// <summary>
        /// Reads ComponentData, so it needs SetComponent to have run. With zero or one reference
        /// there is nothing to switch to, and UpdateOnValue skips reference selection.
        /// </summary>
        public bool CanChangeReference
        {
            get
            {
                return ComponentData.References.Count > 1;
            }
        }
        /// <summary>
        /// Assigning this directly only stores the value. The side effects in SetCurrent (loading
        /// an image, copying text, notifying CurrentColor) happen only when SetCurrent is used.
        /// </summary>
        public virtual YPReference CurrentReference
        {
            get
            {
               return _CurrentReference;
            }
            set
            {
                Set(ref _CurrentReference, value);
            }
        }
        /// <summary>
        /// Acts only when the reference actually changes, as reported by Set, and then handles it
        /// by its subtype. A null reference clears Text only for label and combo box types. Other
        /// types keep their last text.
        /// </summary>
        void SetCurrent(YPReference current)
        {
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                if (current == null)
                {
                    if (Type == "YPTextLabel" || Type == "YPComboBox")
                    {
                        Text = "";
                    }
                    return;
                }

                if (current is YPImageReference)
                {
                    // Image loading is asynchronous, so CurrentImage is updated later, once
                    // SetCurrentImage completes.
                    SetCurrentImage(current as YPImageReference);
                    return;
                }

                if (current is YPColorReference)
                {
                    // CurrentColor has no backing field and is computed from CurrentReference, so
                    // its change has to be announced by hand.
                    RaisePropertyChanged("CurrentColor");
                    return;
                }

                if (current is YPTextReference)
                {
                    Text = (current as YPTextReference).Text;
                }
            }

        }

        /// <summary>
        /// Returns null whenever the current reference is missing or is not a color reference.
        /// </summary>
        public string CurrentColor
        {
            get
            {
                if (CurrentReference != null && CurrentReference is YPColorReference)
                {
                    return (CurrentReference as YPColorReference).Color;
                }
                return null;
            }
        }

        private YPImageViewModel _CurrentImage;
        public YPImageViewModel CurrentImage
        {
            get { return _CurrentImage; }
            set
            {
                Set(ref _CurrentImage, value);
            }
        }

        /// <summary>
        /// A fixed six-slot array. LocalVar below exposes its last slot, index 5.
        /// </summary>
        public double[] LocalVars
        {
            get { return _LocalVar; }
        }

        /// <summary>
        /// Ten slots. Slot 0 backs Value. For the YPScript type, SetValue copies each incoming
        /// value into the slot with the same index, so the array only has room for ten.
        /// </summary>
        public double[] Values
        {
            get { return _Values; }
        }

        public double LocalVar
        {
            get
            {
                return LocalVars[5];
            }
            set
            {
                LocalVars[5] = value;
            }
        }
        /// <summary>
        /// Source of the image list used by SetCurrentImage. It is set in SetComponent.
        /// </summary>
        protected YPStationScreen ScreenData;
        private bool UpdateOnSetValue;
        private double[] _Values = new Double[10];
        private double[] _LocalVar = new Double[6];
        /// <summary>
        /// Starts at 1. It changes only when a YPScript component receives a set of values.
        /// </summary>
        private int _ValueCnt = 1;
        public int ValueCnt
        {
            get { return _ValueCnt; }
            set
            {
                _ValueCnt = value;
            }
        }

        /// <summary>
        /// Used while no address value has been assigned. The YPValue getter then builds a new
        /// YPAddressValue from it on every read.
        /// </summary>
        public int DefaultValue { get; set; }
        protected YPStationComponent ComponentData;
        
        YPAddressValue _YPValue;
        /// <summary>
        /// Never returns null. When no value has been assigned, each read yields a new default
        /// instance that is not stored, so HasValue stays false.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                if (_YPValue == null)
                {
                    return new YPAddressValue(DefaultValue);
                }
                return _YPValue;
            }
            set
            {
                _YPValue = value;
            } 
        }
        /// <summary>
        /// Until a value is assigned, the getter copies slot 0 of the default value into _Values[0]
        /// on each read. After that, it returns the scaled value stored by UpdateValue.
        /// </summary>
        public virtual double Value
        {
            get
            {
                if(!HasValue)
                {
                    _Values[0] = YPValue.Values[0];
                }
                return _Values[0];
            }
            set
            {
                Set(ref _Values[0],value);                
            }
        }

        /// <summary>
        /// Checks the backing field, because the YPValue property itself never returns null.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return _YPValue != null;
            }
        }
        public bool HasAddress
        {
            get
            {
                return Address != null;
            }
        }
        public YPAddress Address { get; set; }

        private bool _IsTransparent;
        /// <summary>
        /// The BackgroundColor getter depends on this flag, so a change here also raises a change
        /// for BackgroundColor.
        /// </summary>
        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                if (Set(ref _IsTransparent, value))
                {
                    RaisePropertyChanged("BackgroundColor");
                }
            }
        }


        private string _BackgroundColor;
        /// <summary>
        /// When transparent, the getter returns a color with zero alpha and keeps the stored color
        /// for later.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                if (IsTransparent)
                {
                    return "#00000000";
                }
                return _BackgroundColor;
            }
            set
            {
                Set(ref _BackgroundColor, value);
            }
        }

        private string _ComponentColor;

        public string ComponentColor
        {
            get { return _ComponentColor; }
            set
            {
                Set(ref _ComponentColor, value);
            }
        }
        /// <summary>
        /// Does nothing while the component is disabled or the script is blank. Exceptions are not
        /// rethrown. They are sent as a ServiceScriptExceptionEvent that carries this name, the
        /// parent's name (if any) and the script text.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception exception)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(exception,this.Name,this.ParentComponent?.Name,script));
                }
            }
        }
        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }

        /// <summary>
        /// Creates an address value if none exists yet and stores the integer in it. It then passes
        /// the same instance back with update set to true. Because the object compared is the one
        /// already held, the equality check in SetValue would see no change, and the flag is what
        /// forces the script and display refresh.
        /// </summary>
        public void SetValue(int newValue)
        {

            if(!HasValue)
            {
                YPValue = new YPAddressValue();
            }
            YPValue.SetValue(newValue);
            SetValue(YPValue,true);

        }
        /// <summary>
        /// A one-shot flag. After SetDefault, the next SetValue is treated as a change even if the
        /// value is equal.
        /// </summary>
        private bool DefaultSet{get;set;}

        /// <summary>
        /// Resets the value to 0 (only if one was assigned) and re-applies the stored component
        /// properties, which undoes any property changes made by scripts. It then restores the base
        /// address. ValueKnown is cleared after SetValue(0) has set it, so queued readers run again
        /// on the next real value.
        /// </summary>
        public virtual void SetDefault()
        {
            if (HasValue)
            {
                 SetValue(0);
            }
            SetProperties(ComponentData);
            Address = ComponentData.BaseAddress;
            ValueKnown = false;
            DefaultSet = true;
        }
        /// <summary>
        /// Order matters here. The change test runs before the swap. The old instance is unhooked
        /// before the new one is hooked, so only the current address value can trigger UpdateValue.
        /// Value is recomputed before any scripts run. With no previous value, or right after
        /// SetDefault, the call always counts as a change.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            bool hasChanged = HasValue ? !item.Equals(YPValue) : true;
            if(DefaultSet)
            {
                DefaultSet = false;
                hasChanged = true;
            }
            
            if(YPValue != null)
            {
                YPValue.OnValueChanged -= new YPAddressValue.ValueChanged(YPValue_OnValueChanged);
            }
            YPValue = item;
            YPValue.OnValueChanged += new YPAddressValue.ValueChanged(YPValue_OnValueChanged);            
            UpdateValue();
            // On the first value after being unknown, the OnGetValue script of each component that
            // read this value early is run. The queue is not emptied, so the same components run
            // again each time the value becomes known again after SetDefault or an address change.
            if(!ValueKnown)
            {
                ValueKnown = true;
                foreach (IScriptComponent next in CallWhenValueKnown)
                {
                    next.RunValueScript();
                }
            }
            if (hasChanged || update)
            {
                switch (Type)
                {
                    // Script components keep every value, not only the first, for GetValue(nr).
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int a = 0; a < item.Values.Count; a++)
                        {
                            _Values[a] = item.Values[a];
                        }    
                        break;
                }
                // The script runs before the display update, so Text reflects any change the
                // script makes to Value.
                RunValueScript();
                UpdateDisplayValue();
            }
            // Runs on every call, changed or not. Value is truncated toward zero here, so 3.7
            // becomes 3.
            UpdateOnValue((int)Value);
            
        }

        /// <summary>
        /// Reads the raw number in the configured format (with the optional byte swap) and scales
        /// it into engineering units. When UpdateOnSetValue is true, it also refreshes Text.
        /// </summary>
        private void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if(UpdateOnSetValue)
            {
                UpdateDisplayValue();
            }
            
            
        }

        /// <summary>
        /// Hooked to the current address value in SetValue, so changes made inside that value are
        /// picked up without another SetValue call.
        /// </summary>
        void YPValue_OnValueChanged()
        {
            UpdateValue();
        }
        
        protected virtual int BitNr { get; set; }
        protected bool IsInverse { get; set; }
        private double MeasuredValue1 { get; set; }
        private double MeasuredValue2 { get; set; }
        private double EngineeringValue1 { get; set; }
        private double EngineeringValue2 { get; set; }
        private bool SwapMsbLsb { get; set; }
        /// <summary>
        /// Display mask. Each '#' or '*' is a digit placeholder, and any other character acts as
        /// the separator (see GetCounts).
        /// </summary>
        private string Masker { get; set; }
        /// <summary>
        /// Passed unchanged to YPAddressValue.GetValue whenever the raw number is read.
        /// </summary>
        int Format { get; set; }
        /// <summary>
        /// Holds each component that asked for this value while it was unknown. Duplicates and this
        /// component itself are kept out by GetComponentValue.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown{get;set;}
        #region Visible
        private bool _IsVisible = true;
        public int Height
        {
            get { return _Height; }
            set
            {
                Set(ref _Height, value);
            }
        }

        private int _Height;

        public int Width
        {
            get { return _Width; }
            set
            {
                Set(ref _Width, value);
            }
        }

        private int _Width;

        public int Top
        {
            get { return _Top; }
            set
            {
                Set(ref _Top, value);
            }
        }

        private int _Top;

        public int Left
        {
            get { return _Left; }
            set
            {
                Set(ref _Left, value);
            }
        }

        private int _Left;

        public int Index
        {
            get { return _Index; }
            set
            {
                Set(ref _Index, value);
            }
        }

        private int _Index;

        /// <summary>
        /// Must be the first call after construction, since most members read ComponentData. The
        /// address is set before the properties are applied, and SetFirst runs last so that the
        /// initial reference is chosen with the final settings.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen,YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
            SetFirst();
        }
        /// <summary>
        /// Sets the value when the name matches this component. Otherwise the request is handed up
        /// the parent chain. It is silently dropped at the root.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
                return;
            }
            if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
            }
        }
        /// <summary>
        /// A caller that asks before the value is known is queued once, so its OnGetValue script
        /// can be run again later. A component reading itself gets the scaled Value. Other
        /// components get the result of GetValue(), which first runs OnSetValue and then converts
        /// back to raw units. It returns 0 when no component in the chain has the name.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }
                if (caller.Equals(this))
                {
                    return Value;
                }
                return GetValue().GetValue(Format, SwapMsbLsb);
            }
            if (ParentComponent != null)
            {
                return ParentComponent.GetComponentValue(targetName, caller);
            }
            return 0d;
        }
        private bool _IsAddressEnabled=true;
        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set
            {
                Set(ref _IsAddressEnabled, value);
            }
        }

        /// <summary>
        /// A group can only hide a member. If GroupName is set and that component's "visible"
        /// property, looked up up the parent chain, is false, this returns false whatever the own
        /// flag says. If the group is not found, the own flag decides.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GroupName))
                {
                    return _IsVisible;
                }

                var value = GetPropertyValue(GroupName, "visible");
                if (value == null)
                {
                    return _IsVisible;
                }
                if (!((bool)value))
                {
                    return false;
                }
                return _IsVisible;
            }
            set
            {
                if (Set(ref _IsVisible, value))
                {
                    // Only YPLevel components report visibility changes to their parent.
                    if (ParentComponent != null && Type.Equals("YPLevel"))
                    {
                        ParentComponent.ParentPropertyChanged(Name, "IsVisible");
                    }
                }
            }
        }
        /// <summary>
        /// Bounds used only in GetUncalculatedValue, and only when an engineering range is set.
        /// Both default to 0, which would then clamp every outgoing value to 0.
        /// </summary>
        public virtual int Min { get; set; }
        public virtual int Max { get; set; }

        /// <summary>
        /// OnGetValue runs after a new value arrives. OnSetValue runs in GetValue() before the
        /// value is converted back for sending.
        /// </summary>
        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }

        /// <summary>
        /// Unlike SetPropertyValue, a request that reaches the root without a name match is not
        /// dropped. It is broadcast as a SetPropertyMessage.
        /// </summary>
        public void OnSetProperty(string component,string element,string value)
        {
            
            if (component.Equals(Name))
            {
                SetProperty(element, value);
                return;
            }
            if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
                return;
            }
            
            Messenger.Default.Send(new SetPropertyMessage(component, element, value));
        }
        /// <summary>
        /// Returns true as soon as the name matches, even if SetProperty did not recognise the
        /// property. It returns false only when no component in the chain has the name.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName,string propertyName,string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName,value);
                return true;
            } 
            if (ParentComponent != null)
            {
               return ParentComponent.SetPropertyValue(componentName, propertyName, value);   
            }
            return false;
        }
        /// <summary>
        /// Keys match without regard to case. Integer and font size parsing use the current
        /// culture, while the four scaling values use the invariant culture. A bad number throws
        /// from Parse. "color" and "backgroundcolor" set the same property. "value" does not store
        /// anything: it only drives reference selection or animation. Unknown keys change nothing
        /// and return false.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool worked = true;
            switch (name.ToLower())
            {
                case "height":
                    Height = int.Parse(value);
                    break;
                case "width":
                    Width = int.Parse(value);
                    break;
                case "top":
                    Top = int.Parse(value);
                    break;
                case "left":
                    Left = int.Parse(value);
                    break;
                case "index":
                    Index = int.Parse(value);
                    break;
                case "name":
                    Name = value;
                    break;
                case "caption":
                    Caption = value;
                    break;
                case "color":
                    BackgroundColor = value;
                    break;
                case "componentcolor":
                    ComponentColor = value;
                    break;
                case "backgroundcolor":
                    BackgroundColor = value;
                    break;
                case "type":
                    Type = value;
                    break;
                case "text":
                    Text = value;
                    break;
                case "font.name":
                    Font = value;
                    break;
                case "font.size":
                    FontSize = double.Parse(value);
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                case "font.color":
                    FontColor = value;
                    break;
                case "visible":
                    IsVisible = value.Parse();
                    break;
                case "transparent":
                    IsTransparent = value.Parse();
                    break;
                case "alignment":
                case "textalignment":
                    TextAlignment = int.Parse(value);
                    break;
                case "groupname":
                    GroupName = value;
                    break;
                case "orientation":
                    Orientation = int.Parse(value);
                    break;
                case "addressenabled":
                    IsAddressEnabled = value.Parse();
                    break;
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
                    Format = int.Parse(value);
                    break;
                case "ongetvalue":
                    OnGetValue = value;
                    break;
                case "onsetvalue":
                    OnSetValue = value;
                    break;
                case "ontimervalue":
                    OnTimerValue = value;
                    break;
                case "timerdisabled":
                    TimerDisabled = value.Parse();
                    break;
                case "value":
                    UpdateOnValue(int.Parse(value));
                    break;
                case "interval":
                   Interval =int.Parse(value);
                   break;
                default:
                    worked = false;
                    break;

            }
            return worked;
        }
        /// <summary>
        /// Answers for this component when the name matches, otherwise asks the parent. It returns
        /// null at the root.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
            {
                return GetPropertyValue(property);
            }
            return ParentComponent?.GetPropertyValue(component, property);
        }
        /// <summary>
        /// The keys read here differ from those written by SetProperty. "font.height" is also
        /// accepted, while "componentcolor", "backgroundcolor" and "orientation" are not, so those
        /// return null. Value-type results come back boxed.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            switch (propertyName.ToLower())
            {
                case "ongetvalue":
                    return OnGetValue;
                case "onsetvalue":
                    return OnSetValue;
                case "ontimervalue":
                    return OnTimerValue;
                case "timerdisabled":
                    return TimerDisabled;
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
                case "height":
                    return Height;
                case "width":
                    return Width;
                case "top":
                    return Top;
                case "left":
                    return Left;
                case "index":
                    return Index;
                case "name":
                    return Name;
                case "caption":
                    return Caption;
                case "color":
                    return BackgroundColor;
                case "type":
                    return Type;
                case "text":
                    return Text;
                case "font.name":
                    return Font;
                case "font.height":
                case "font.size":
                    return FontSize;
                case "font.bold":
                    return FontWeight;
                case "font.color":
                    return FontColor;
                case "visible":
                    return IsVisible;
                case "transparent":
                    return IsTransparent;
                case "alignment":
                case "textalignment":
                    return TextAlignment;
                case "groupname":
                    return GroupName;
                case "addressenabled":
                    return IsAddressEnabled;
                case "interval":
                  return Interval;
                default:
                    break;

            }
            return null;
        }
        /// <summary>
        /// Empty here. A child YPLevel calls this when its visibility changes.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
            
        }
        /// <summary>
        /// Never answers by itself. It only forwards to the parent, so it yields null unless an
        /// ancestor overrides it.
        /// </summary>
        public virtual object GetOtherValue(string componentName,string propertyName)
        {
            if (ParentComponent != null)
            {
                return ParentComponent.GetOtherValue(componentName, propertyName);
            }
            return null;
            
        }
        /// <summary>
        /// Only the YPScript type reports more than one value.
        /// </summary>
        public int GetValueCnt()
        {
            if (Type.Equals("YPScript"))
            {
                return ValueCnt;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Uses a 1-based index. For example, with ValueCnt 3, GetValue(2) returns Values[1], while
        /// GetValue(0) or GetValue(4) fall back to Value. For other types only nr 1 reads the
        /// array, and that slot is refreshed from the default value only through the Value getter.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr >0 && GetValueCnt() >= nr)
            {
                return Values[nr - 1];
            }
            return Value;
        }
        #endregion Visible
        #region ITorvoLiaViewModel Members
        /// <summary>
        /// Every name-based lookup walks upward through this link until it finds a match or reaches
        /// a component with no parent.
        /// </summary>
        public IYPBaseViewModel ParentComponent { get; set; }
        public int Orientation { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// When false, RunScript skips all scripts. The constructor sets it to true.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                Set(ref _IsEnabled, value);
            }
        }

        private bool _IsEnabled;
        public void ShowForm(string formName)
        {
            Messenger.Default.Send(new ShowFormMessage(formName));
            
        }
        /// <summary>
        /// A null form name is passed on to the message unchanged.
        /// </summary>
        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send(new CloseFormMessage(formName,false));
        }
        #endregion ITorvoLiaViewModel Members

        /// <summary>
        /// Cleared by SetDefault and by an address change, and set by the first SetValue
        /// afterwards. It controls the queueing in GetComponentValue.
        /// </summary>
        private bool ValueKnown;
        /// <summary>
        /// Public so that a component whose value this one read early can run this again once its
        /// value is known.
        /// </summary>
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

       
        #region IViewModel Members


        /// <summary>
        /// Type and Index come from the component itself, then each stored property is applied in
        /// dictionary order. A "type" or "index" entry in the dictionary therefore overrides them.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (KeyValuePair<string, string> item in component.Properties)
            {  
                SetProperty(item.Key, item.Value);
            }
            
            
        }
        #endregion IViewModel Members

        /// <summary>
        /// Only the animation timer is released. The address value's event handler stays attached.
        /// </summary>
        public virtual void Dispose()
        {
            AnimateTimer?.Dispose();
        }
        #region Animate
        /// <summary>
        /// Created on first enable. A System.Timers.Timer raises Elapsed on a thread-pool thread
        /// unless a synchronizing object is set, so SetNext runs off the thread that started it.
        /// </summary>
        System.Timers.Timer AnimateTimer;
        private void AnimateTimer_Tick(object sender, EventArgs e)
        {
            SetNext();
        }
        #endregion
        /// <summary>
        /// Prefers a reference marked IsDefault and otherwise takes the first one. It does nothing
        /// when the list is empty.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var item = ComponentData.References.FirstOrDefault(x => x.IsDefault);
                if (item == null)
                {
                    item = ComponentData.References.FirstOrDefault();

                }
                if (item != null)
                {
                    SetCurrent(item);
                }
            }

        }
        /// <summary>
        /// Keeps the current reference while it is not the default one and still matches the value.
        /// Otherwise it scans the non-default references in list order, takes the first match, and
        /// falls back to SetFirst. The current reference is tested with the value cast to byte (300
        /// becomes 44), while the scan passes the full integer.
        /// </summary>
        public void SetNew(int value)
        {
            if ((CurrentReference == null) || CurrentReference.IsDefault || !CurrentReference.IsSet((byte)value))
            {
                {
                    bool found = false;
                    foreach (var item in ComponentData.References.Where(anitem => !anitem.IsDefault))
                    {
                        if (item.IsSet(value))
                        {
                            found = true;
                            SetCurrent(item);
                            break;
                        }

                    }
                    if (!found)
                    {
                        SetFirst();
                    }
                }
            }
        }
        /// <summary>
        /// Steps through the references in order. On wrap-around it restarts at index 1, not 0, so
        /// the first entry is skipped while animating. A current reference missing from the list
        /// gives IndexOf -1, so the step lands on index 0.
        /// </summary>
        public void SetNext()
        {
            int index = ComponentData.References.IndexOf(CurrentReference);
            index++;
            if (index >= ComponentData.References.Count)
            {
                index = 1;
            }
            SetCurrent(ComponentData.References[index]);
        }
        /// <summary>
        /// The image view model is fetched from the service locator, keyed by the image ID as a
        /// string. It is filled from the screen's image list only if not yet loaded, and it is
        /// assigned even when no matching image exists. Being async void, the caller does not wait
        /// for it.
        /// </summary>
        public async void SetCurrentImage(YPImageReference reference)
        {
            var newdata = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
            if (!newdata.Loaded)
            {
                var image = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
                if (image != null)
                {
                    await newdata.SetImage(image);
                }
            }
            CurrentImage = newdata;

        }
        #region Mark Functions

        
        /// <summary>
        /// These types keep the Text set by references or properties. Every other type shows the
        /// masked Value.
        /// </summary>
        public void UpdateDisplayValue()
        {
            switch(Type)
            {
                case "YPRadioButton":
                case "YPCheckBox":
                case "YPTextLabel":
                case "YPComboBox":
                case "YPButton":
                    return;
            }

   
            Text = GetDisplayValue(Value);
            
        }
        /// <summary>
        /// Runs OnSetValue first so the script can adjust Value, then converts back to raw units,
        /// truncates to int and writes the result into the held address value. It returns that
        /// instance itself. For example, with measured 0..4000, engineering 0..100, Min 0, Max 100
        /// and Value 25, the stored raw value is 1000.
        /// </summary>
        public YPAddressValue GetValue()
        {            
            RunScript(OnSetValue);
            var sendValue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)(sendValue));
            return result;

        }

        /// <summary>
        /// Same lookup as GetPropertyValue(component, property), with the comparison run on the
        /// requested name rather than on Name.
        /// </summary>
        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
            {
                return GetPropertyValue(propertyName);
            }
            if (ParentComponent != null)
            {
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            }
            return null;
        }
        #region DigitSeperator
        /// <summary>
        /// Counts digit placeholders before and after the separator. "###.##" gives 3, 2 and '.'.
        /// Every non-placeholder character replaces the separator, and every placeholder after the
        /// first one counts as trailing, so "#,###.##" gives 1, 5 and '.'. With no mask, the result
        /// is 0, 0 and '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool set = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return;
            }
            for (int index = 0; index < Masker.Length; index++)
            {
                var c = Masker[index];
                if (c == '#' || c == '*')
                {
                    if (set)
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
                    set = true;
                }
            }
        }

        /// <summary>
        /// Treats the value as a count of the smallest unit. For example, with "##.##" and 1234:
        /// mul is 100, pre is 12, post is floor(1234 - 1200) = 34, giving "12.34". For -1234 the
        /// sign is stripped and then prefixed, giving "-12.34". Without trailing placeholders,
        /// "####" pads 42 to "0042".
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return string.Format("{0}", value);
            }
            int preCount, secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            if (secCount > 0)
            {
                double mul = Math.Pow(10, secCount);
                var calcValue = value / mul;
                bool isNeg = calcValue < 0;
                if (calcValue < 0)
                {
                    calcValue *= -1;
                }
                var pre = Math.Floor(calcValue);
                var post = Math.Floor(Math.Abs(value) - pre * mul);
                return (isNeg ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", pre, seperator, post);

            }
            return string.Format("{0" + GetZeros(preCount) + "}", value);
        }

        /// <summary>
        /// Builds a format-spec suffix, for example 3 gives ":000", which zero-pads to that many
        /// digits. 0 gives an empty suffix, so no padding.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
            {
                return "";
            }
            string s = ":";
            for (int a = 0; a < count; a++)
            {
                s += "0";
            }
            return s;
        }

        /// <summary>
        /// Keeps only digits and minus signs, dropping grouping characters, spaces and units.
        /// </summary>
        public string StripString(string value)
        {
            var chars = value.Where(c => char.IsDigit(c) || (c == '-'));
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue. The text is split on the mask's separator, and the first two
        /// parts are rejoined with the current culture's decimal separator so that double.TryParse
        /// reads them. The result is then scaled back, so "12.34" with "##.##" gives 12.34 × 100 =
        /// 1234. Blank input returns false with 0.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue = 0;
                return false;
            }
            int preCount, secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            var parts = value.Split(new[] { seperator });
            var strippedValue = parts.Length > 1 ? string.Format("{0}{1}{2}", StripString(parts[0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(parts[1])) : StripString(value);
            var ret = double.TryParse(strippedValue, out newValue);
            if (ret && secCount > 0)
            {
                double mul = Math.Pow(10, secCount);
                newValue = newValue * mul;
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Maps the raw value linearly from the measured range onto the engineering range. For
        /// example, with measured 0..4000 and engineering 0..100, 1000 becomes 0 + 1000 × (100 /
        /// 4000) = 25. With a zero measured range (the defaults), the value passes through
        /// unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double result = value;
            if (MeasuredValue2 - MeasuredValue1 != 0)
            {
                result = EngineeringValue1 + ((result - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
            }
            return result;

        }

        /// <summary>
        /// The inverse of GetCalculatedValue, with clamping to Min and Max applied first, and only
        /// when an engineering range is set. For example, 25 becomes 0 + 25 × (4000 / 100) = 1000.
        /// With Max 100, 150 is first clamped to 100 and gives 4000. If Min exceeds Max, Min wins.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            double result = Input;
            if(EngineeringValue2-EngineeringValue1!=0)
            {
                if(result>Max)
                {
                    result = Max;
                }
                if(result<Min)
                {
                    result = Min;
                }
                result = MeasuredValue1 + ((result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return result;
        }

        /// <summary>
        /// For YPAnimate, bit 0 of the value switches the animation, and only a change of that bit
        /// acts. For example, 3 starts it, and a later 2 stops it and returns to the first
        /// reference. Other types choose a reference by value when there is more than one.
        /// </summary>
        private void UpdateOnValue(int newValue)
        {
            switch(Type)
            {
                case "YPAnimate":
                    if ((Enabled != ((newValue & 1) != 0)))
                    {
                        Enabled = (newValue & 1) != 0;
                        if (Enabled)
                        {
                            if (AnimateTimer == null)
                            {
                                AnimateTimer = new Timer();
                                // Without a positive Interval, the timer keeps its own default
                                // period.
                                if (Interval > 0) AnimateTimer.Interval = Interval;
                                AnimateTimer.Elapsed += AnimateTimer_Tick;
                            }
                            AnimateTimer.Start();
                        }
                        else
                        {
                            if (AnimateTimer != null)
                            {
                                AnimateTimer.Stop();
                            }
                            SetFirst();
                        }
                    }
                break;
                default:
                     if(CanChangeReference)
                                 SetNew(newValue);
                     break;
            }

        }
        /// <summary>
        /// When the name matches and the address is absent or differs (as judged by
        /// Address.Equals), the value is marked unknown so that queued readers run again on the
        /// next value. A missing address is created and reported as a change. An existing one is
        /// updated in place, and the result says whether it differed. A name that does not match is
        /// passed to the parent.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component))
            {
                if (!HasAddress || !Address.Equals(newAddress))
                {
                    ValueKnown = false;
                }
            }
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress);
                    return true;

                }
                else
                {
                    bool ret = !Address.Equals(newAddress);
                    Address.SetAddress(newAddress);
                    return ret;
                }
                
            }
            if (ParentComponent != null)
            {
                return ParentComponent.SetComponentAddress(component, newAddress);
            }
            return false;
        }
        #endregion
        #region Label Functions
        /// <summary>
        /// Written by text references, by UpdateDisplayValue for most types, and by the "text" and
        /// "caption" properties.
        /// </summary>
        public virtual string Text
        {
            get { return _Text; }
            set
            {
                Set(ref _Text, value);
            }
        }
        private string _Text;

        /// <summary>
        /// Has no storage of its own. It reads Text, and its setter fills Text only while Text is
        /// blank, so a caption never overwrites existing text.
        /// </summary>
        public string Caption
        {
            get { return Text; }
            set
            {
                if (string.IsNullOrWhiteSpace(Text))
                    Text = value;
            }
        }
        #endregion
    }
}
