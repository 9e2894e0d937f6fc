/*
 * Drives one configurable on-screen component that shows a station address value. SetComponent
 * stores the definition, applies its string key/value settings through SetProperty and selects the
 * first reference. SetValue then decodes the raw value, scales it linearly into Value, formats it
 * with a digit mask into Text, runs Lua scripts and chooses an image, color or text reference from
 * the value's bits. For "YPAnimate" components a timer cycles through the references instead.
 * Name-based requests that do not match Name climb the ParentComponent chain. SetComponent must
 * run before any value or reference method, since those read ComponentData.
 */
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    /// <summary>
    /// Acts as both a bindable view model (IYPBaseViewModel) and the context object handed to Lua
    /// scripts (IScriptComponent), so scripts call its public methods.
    /// </summary>
    public class YPPumpViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {

        /// <summary>
        /// Backing field for CurrentReference; SetCurrent writes it through Set so the reference's
        /// side effects run only on a real change.
        /// </summary>
        protected YPReference _CurrentReference;

        /// <summary>
        /// Supplies ImageList when SetCurrentImage has to load an image that is not loaded yet.
        /// </summary>
        protected YPStationScreen ScreenData;

        /// <summary>
        /// Holds References, BaseAddress and Properties; null until SetComponent, and every
        /// reference method dereferences it.
        /// </summary>
        protected YPStationComponent ComponentData;

        public bool CanChangeReference
        {
            // True only with two or more references; with one there is nothing to switch to, so
            // UpdateOnValue skips SetNew.
            get { return ComponentData.References.Count > 1; }
        }

        public virtual YPReference CurrentReference
        {
            get { return _CurrentReference; }

            set
            {
                // Raises the change notification only; unlike SetCurrent it does not update Text,
                // CurrentImage or CurrentColor.
                Set(ref _CurrentReference, value);
            }
        }

        /// <summary>
        /// Applies the new reference by kind, but only when Set reports a change: null clears Text
        /// for label and combo types, an image reference starts an async image load, a color
        /// reference notifies CurrentColor, and a text reference copies its Text.
        /// </summary>
        private void SetCurrent(YPReference current)
        {
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                if (current == null)
                {
                    if (Type== "YPTextLabel" || Type == "YPComboBox")
                        Text = "";
                }
                else if (current is YPImageReference)
                {
                    SetCurrentImage(current as YPImageReference);
                }
                else if (current is YPColorReference)
                {
                    // CurrentColor is computed from CurrentReference and has no backing field, so
                    // bindings only refresh when it is notified here.
                    RaisePropertyChanged("CurrentColor");                    
                }
                else if (current is YPTextReference)
                {
                    Text = (current as YPTextReference).Text;
                }
            }
        }

        public string CurrentColor
        {
            // Null unless the current reference is a color reference.
            get { return CurrentReference != null && CurrentReference is YPColorReference ? (CurrentReference as YPColorReference).Color : null; }
        }


        private  YPImageViewModel _CurrentImage;

        public YPImageViewModel CurrentImage
        {
            get { return _CurrentImage; }

            set
            {
                Set(ref _CurrentImage, value);
            }
        }

        /// <summary>
        /// Run state of the "YPAnimate" timer; UpdateOnValue compares it with bit 0 of the value
        /// and acts only when the two differ.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Timer period in milliseconds; applied only when AnimateTimer is first created and only
        /// if above zero, so later changes do not reach an existing timer.
        /// </summary>
        public int Interval { get; set; }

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
        /// Bold flag, set from the "font.bold" setting.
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
        /// Alignment as a plain integer, set from either "alignment" or "textalignment".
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
        #region IYPBaseViewModel Members

        public Guid ChildAddress { get; set; }

        public Guid ComponentID
        {
            get
            {
                return ComponentData != null ? ComponentData.ID : Guid.Empty;
            }
        }

        /// <summary>
        /// Up to ten values; slot 0 doubles as the backing for Value, and "YPScript" components
        /// copy every raw value into it in SetValue.
        /// </summary>
        private double[] _Values = new double[10];
        /// <summary>
        /// Hands out the six-slot array itself, so callers read and write its slots in place.
        /// </summary>
        public double[] LocalVars
        {
            get { return _LocalVar; }
        }

        public double[] Values
        {
            get { return _Values; }
        }

        private double[] _LocalVar = new double[6];

        /// <summary>
        /// Maps to slot 5, the last entry of LocalVars.
        /// </summary>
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
        /// Starts at 1 and is changed only by "YPScript" components in SetValue; GetValueCnt
        /// ignores it for every other type.
        /// </summary>
        private int _ValueCnt = 1;

        public int ValueCnt
        {
            get { return _ValueCnt; }
            set { _ValueCnt = value; }
        }

        public int DefaultValue { get; set; }

        private YPAddressValue _YPValue;

        /// <summary>
        /// Before a real value arrives, each read builds a fresh YPAddressValue from DefaultValue
        /// that is never stored, so changes made to it are not kept; HasValue tells the two cases
        /// apart.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                if (_YPValue == null) return new YPAddressValue(DefaultValue);
                return _YPValue;
            }
            set
            {
                _YPValue = value;
            }
        }

        public virtual double Value
        {
            get
            {
                // Until a real value arrives, slot 0 is refreshed on every read from the
                // placeholder built from DefaultValue.
                if (!HasValue) _Values[0] = YPValue.Values[0];
                return _Values[0];
            }
            set
            {
                // Set on the array slot by ref updates slot 0 and raises a change for "Value".
                Set(ref _Values[0], value);
            }
        }

        public bool HasValue
        {
            get { return _YPValue != null; }
        }

        public bool HasAddress
        {
            get { return Address != null; }
        }

        public YPAddress Address { get; set; }

        private bool _IsTransparent;

        public bool IsTransparent
        {
            get { return _IsTransparent; }

            set
            {
                // BackgroundColor depends on IsTransparent, so its binding has to be notified too.
                if (Set(ref _IsTransparent, value))
                {
                    RaisePropertyChanged(() => BackgroundColor);
                }
            }
        }

        public string BackgroundColor
        {
            get
            {
                // An ARGB value with zero alpha while transparent; the stored color is kept and
                // returns when transparency is cleared.
                if (IsTransparent)
                    return "#00000000";
                else
                    return _BackgroundColor;
            }
            set
            {
                Set(ref _BackgroundColor, value);
            }
        }

        private string _BackgroundColor;

        private string _ComponentColor;

        public string ComponentColor
        {
            get { return _ComponentColor; }

            set
            {
                Set(ref _ComponentColor, value);
            }
        }

        private string _Text;

        public virtual string Text
        {
            get { return _Text; }

            set
            {
                Set(ref _Text, value);
            }
        }

        /// <summary>
        /// Reads are the same as Text.
        /// </summary>
        public string Caption
        {
            get
            {
                return Text;
            }
            set
            {
                // Fills Text only while it is blank, so a "text" setting applied before "caption"
                // wins, and a caption applied first is overwritten by a later "text".
                if (string.IsNullOrWhiteSpace(Text))
                    Text = value;
            }

        }

        /// <summary>
        /// Receives every name-based request whose target is not this component's Name.
        /// </summary>
        public IYPBaseViewModel ParentComponent { get; set; }

        public int Orientation { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        

        public string GroupName { get; set; }

        private bool _IsEnabled;
        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }

            set
            {
                Set(ref _IsEnabled, value);
            }
        }

        private int _Height;

        public int Height
        {
            get { return _Height; }

            set
            {
                Set(ref _Height, value);
            }
        }

        private int _Width;

        public int Width
        {
            get { return _Width; }

            set
            {
                Set(ref _Width, value);
            }
        }

        private int _Top;

        public int Top
        {
            get { return _Top; }

            set
            {
                Set(ref _Top, value);
            }
        }

        private int _Left;

        public int Left
        {
            get { return _Left; }

            set
            {
                Set(ref _Left, value);
            }
        }

        private int _Index;

        public int Index
        {
            get { return _Index; }

            set
            {
                Set(ref _Index, value);
            }
        }

        private bool _IsAddressEnabled = true;

        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }

            set
            {
                Set(ref _IsAddressEnabled, value);
            }
        }

        private bool _IsVisible = true;

        public bool IsVisible
        {
            get
            {
                // A group member is hidden whenever the component named by GroupName reports
                // "visible" as false, whatever its own flag; null, when the group is not found,
                // leaves the own flag in charge.
                if (!string.IsNullOrWhiteSpace(GroupName))
                {
                    var groupVisible = GetPropertyValue(GroupName, "visible");
                    if (groupVisible != null && !(bool)groupVisible)
                        return false;
                }
                return _IsVisible;
            }

            set
            {
                // Only "YPLevel" components tell their parent, and only when the flag actually
                // changed.
                if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
                    ParentComponent.ParentPropertyChanged(Name, "IsVisible");
            }
        }

        public virtual int Min { get; set; }

        public virtual int Max { get; set; }

        #endregion



        public string OnGetValue { get; set; }

        public string OnSetValue { get; set; }

        public string OnTimerValue { get; set; }

        public bool TimerDisabled { get; set; }

        /// <summary>
        /// updateOnSet decides whether every decoded value refreshes Text at once in UpdateValue,
        /// or only values that SetValue sees as changed.
        /// </summary>
        public YPPumpViewModel(bool updateOnSet = true)
        {
            Enabled = false;
            IsEnabled = true;
            TimerDisabled = false;
            DefaultSet = false;
            DefaultValue = 0;
            MeasuredValue1 = 0;
            MeasuredValue2 = 0;
            EngineeringValue1 = 0;
            EngineeringValue2 = 0;

            SwapMsbLsb = false; ;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            CallWhenValueKnown = new Queue<IScriptComponent>();
            // Design-time preview gets a sample value and color reference without any
            // ComponentData.
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference()
                {
                    Color = "#FFFF00",
                });

                CurrentImage = new YPImageViewModel();
            }
        }

        /// <summary>
        /// Set by SetDefault so the next SetValue counts as a change and reruns scripts and the
        /// display even if the value is equal.
        /// </summary>
        private bool DefaultSet { get; set; }

        /// <summary>
        /// Copies Type and Index, then applies each setting in the dictionary's enumeration order;
        /// unknown keys are ignored because SetProperty just returns false, and malformed numbers
        /// throw from Parse.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (KeyValuePair<string, string> setting in component.Properties)
            {
                SetProperty(setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// Handled here when the name matches, otherwise passed up the parent chain; the top
        /// component without a parent broadcasts a SetPropertyMessage through the MvvmLight
        /// Messenger.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {

            if (component.Equals(Name))
            {
                SetProperty(element, value);
            }
            else if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
            }
            else
                Messenger.Default.Send(new SetPropertyMessage(component, element, value));
        }

        /// <summary>
        /// Same walk as OnSetProperty but returns false at the top instead of broadcasting; a name
        /// match returns true even if the property key is unknown.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }

            else if (ParentComponent != null)
                return ParentComponent.SetPropertyValue(componentName, propertyName, value);
            else
                return false;
        }

        public bool SetProperty(string name, string value)
        {
            bool result = true;
            // Keys are matched case-insensitively through ToLower; integers and "font.size" parse
            // with the current culture, while the four scaling points use the invariant culture.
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
                // "color" and "backgroundcolor" both write BackgroundColor.
                case "color":
                    BackgroundColor=value;
                    break;

                case "componentcolor":
                    ComponentColor=value;
                    break;

                case "backgroundcolor":
                    BackgroundColor=value;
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
                    FontWeight = SelreRex.Extensions.BooleanExtensions.Parse(value);
                    break;

                case "font.color":
                    FontColor = value;
                    break;

                case "visible":
                    IsVisible = SelreRex.Extensions.BooleanExtensions.Parse(value);
                    break;

                case "transparent":
                    IsTransparent = SelreRex.Extensions.BooleanExtensions.Parse(value);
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
                    IsAddressEnabled = SelreRex.Extensions.BooleanExtensions.Parse(value);
                    break;

                case "min":
                    Min = int.Parse(value);
                    break;

                case "max":
                    Max = int.Parse(value);
                    break;

                case "inverse":
                    IsInverse = SelreRex.Extensions.BooleanExtensions.Parse(value);
                    break;

                case "swapmsblsb":
                    SwapMsbLsb = SelreRex.Extensions.BooleanExtensions.Parse(value);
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
                    TimerDisabled = SelreRex.Extensions.BooleanExtensions.Parse(value);
                    break;
                // Does not store the value; it only runs UpdateOnValue to pick a reference or
                // start or stop the animation.
                case "value":
                    UpdateOnValue(int.Parse(value));
                    break;
                case "interval":
                    Interval = int.Parse(value);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns null when no component in the parent chain has the requested name.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);

            else
                return ParentComponent?.GetPropertyValue(component, property);
        }

        public object GetPropertyValue(string propertyName)
        {
            // Read side of SetProperty; "font.height" is an extra alias, while "componentcolor",
            // "backgroundcolor" and "orientation" are not readable and yield null, as does any
            // unknown key.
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
                    return null;

            }
        }

        /// <summary>
        /// Empty hook for derived classes; the "YPLevel" visibility setter calls it on the parent.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {

        }

        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null)
                return ParentComponent.GetOtherValue(componentName, propertyName);
            else
                return null;
        }

        /// <summary>
        /// Every type except "YPScript" reports exactly one value.
        /// </summary>
        public int GetValueCnt()
        {
            if (!Type.Equals("YPScript"))
                return 1;
            return ValueCnt;
        }

        /// <summary>
        /// nr is 1-based: for a "YPScript" with ValueCnt 3, GetValue(2) returns slot 1 and
        /// GetValue(4) or GetValue(0) falls back to Value.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr > 0 && GetValueCnt()>=nr)
                return Values[nr - 1];
            return Value;
        }

        public void ShowForm(string formName)
        {
            Messenger.Default.Send(new ShowFormMessage(formName));
        }

        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send(new CloseFormMessage(formName, false));
        }

        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        /// <summary>
        /// Skipped when the component is disabled or the script is blank; any exception is caught
        /// and sent as a ServiceScriptExceptionEvent carrying the script and the names, so it never
        /// reaches the caller.
        /// </summary>
        protected void RunScript(string script)
        {
            if ( IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));
                }
            }

        }

        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }

        /// <summary>
        /// Creates a value object if there is none, writes into it, then runs the full SetValue
        /// path with update set, so scripts and the display always rerun.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (!HasValue)
            {
                YPValue = new YPAddressValue();
            }

            YPValue.SetValue(newValue);
            SetValue(YPValue, true);
        }

        /// <summary>
        /// Zeroes the current value if there is one, reapplies the definition's settings and base
        /// address, and marks the value unknown and the default as set, so the next SetValue is
        /// forced through as a change.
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

        public void SetValue(YPAddressValue item, bool update = false)
        {
            // With no real value yet, any incoming value counts as changed.
            bool valueChanged = HasValue ? !item.Equals(YPValue) : true;

            if (DefaultSet)
            {
                DefaultSet = false;
                valueChanged = true;
            }

            // The change handler moves from the old value object to the new one, so in-place
            // updates of the old object no longer reach this component and those of the new one
            // rerun UpdateValue.
            if (YPValue != null)
                YPValue.OnValueChanged -= YPValue_OnValueChanged;

            YPValue = item;

            if (YPValue != null)
                YPValue.OnValueChanged += YPValue_OnValueChanged;

            // Decodes before ValueKnown is set, so the components woken below already read the new
            // value.
            UpdateValue();

            // The first value after construction, SetDefault or an address change runs OnGetValue
            // on every queued component; the queue is iterated, not drained, so the same
            // components run again the next time the value becomes known.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (var component in CallWhenValueKnown)
                    component.RunValueScript();
            }

            if (valueChanged || update)
            {
                // "YPScript" components take the count from the item and copy its raw entries over
                // the slots, slot 0 included.
                switch (Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int x = 0; x < item.Values.Count; x++)
                            _Values[x] = item.Values[x];
                        break;
                    default:
                        break;
                }
                // Scripts run before the display refresh, so anything a script changes in Value is
                // already visible in Text.
                RunValueScript();
                UpdateDisplayValue();
            }
            // Runs on every call, with Value truncated toward zero: 3.7 selects by 3.
            UpdateOnValue((int)Value);
        }

        /// <summary>
        /// Decodes the raw value using Format and SwapMsbLsb, scales it with GetCalculatedValue
        /// into Value, and refreshes Text here only when UpdateOnSetValue is set.
        /// </summary>
        private void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
            {
                UpdateDisplayValue();
            }
        }

        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        /// <summary>
        /// The order matters: Address and the settings must be in place before SetFirst selects the
        /// initial reference from ComponentData.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
            SetFirst();
        }

        /// <summary>
        /// Ignored when no component in the chain has that name.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
            }
            else if (ParentComponent != null)
                ParentComponent.SetComponentValue(componentName, value);
        }

        /// <summary>
        /// When this is the target and its value is not yet known, the caller is queued once to
        /// rerun its OnGetValue later; the component itself reads its scaled Value, while any other
        /// caller gets the raw value rebuilt by GetValue() and decoded with Format. Returns 0 when
        /// no component matches.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if (!ValueKnown)
                {
                    if (!CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                        CallWhenValueKnown.Enqueue(caller);
                }
                if (caller.Equals(this))
                {

                    return Value;
                }
                else
                    return GetValue().GetValue(Format, SwapMsbLsb);
            }
            else if (ParentComponent != null)
                return ParentComponent.GetComponentValue(targetName, caller);
            else
                return 0;
        }

        /// <summary>
        /// "YPAnimate" uses bit 0 as its run flag: 5 (binary 101) runs the animation and 4 stops
        /// it, and only a change of state acts. Every other type with more than one reference picks
        /// its reference from the value.
        /// </summary>
        private void UpdateOnValue(int newValue)
        {
            switch (Type)
            {
                case "YPAnimate":
                    if (Enabled != ((newValue & 1) != 0))
                    {
                        Enabled = ((newValue & 1) != 0);
                        if (Enabled)
                        {
                            if (AnimateTimer == null)
                            {
                                AnimateTimer = new Timer();
                                if (Interval > 0) AnimateTimer.Interval = Interval;
                                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                                // SetNext and the notifications it raises run off the thread that
                                // created the component.
                                AnimateTimer.Elapsed += AnimateTimer_Tick;
                            }
                            AnimateTimer.Start();
                        }
                        else
                        {
                            if (AnimateTimer != null)
                                AnimateTimer.Stop();
                            // Stopping returns the display to the default or first reference.
                            SetFirst();
                        }
                    }
                    break;
                default:
                    if (CanChangeReference)
                        SetNew(newValue);
                    break;
            }
        }

        private Timer AnimateTimer;

        private void AnimateTimer_Tick(object sender, object e)
        {
            SetNext();
        }

        /// <summary>
        /// Prefers a reference flagged IsDefault and otherwise takes the first; an empty list
        /// leaves the current reference as it is.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var reference = ComponentData.References.FirstOrDefault(x => x.IsDefault);

                if (reference == null)
                    reference = ComponentData.References.FirstOrDefault();

                if (reference != null)
                    SetCurrent(reference);
            }
        }

        public void SetNew(int value)
        {
            // Keeps the current reference while it is not the default and still matches; that
            // check casts the value to byte, so 300 is tested as 44.
            if (CurrentReference == null || CurrentReference.IsDefault || !CurrentReference.IsSet((byte)value))
            {
                bool found = false;
                // Candidates are tested in list order with the full value; the first match wins,
                // and with none the default or first reference is shown.
                foreach (var anitem in ComponentData.References.Where(x => !x.IsDefault))
                {
                    if (anitem.IsSet(value))
                    {
                        found = true;
                        SetCurrent(anitem);
                        break;
                    }
                }
                if (!found)
                    SetFirst();
            }
        }

        /// <summary>
        /// Wraps to index 1 rather than 0, so the first reference is left out of the cycle: with
        /// four references, index 3 advances to 1. A current reference that is not in the list
        /// (IndexOf gives -1) starts at index 0.
        /// </summary>
        public void SetNext()
        {
            int pos = ComponentData.References.IndexOf(CurrentReference);
            pos++;
            if (pos >= ComponentData.References.Count)
                pos = 1;
            SetCurrent(ComponentData.References[pos]);
        }

        /// <summary>
        /// async void, so callers cannot await it. It resolves the image view model from the
        /// ServiceLocator keyed by the image ID text and loads it from ScreenData only when it is
        /// not yet loaded. CurrentImage is assigned even when the image is missing from the list.
        /// </summary>
        public async void SetCurrentImage(YPImageReference reference)
        {
            var yPImageViewModel = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
            if (!yPImageViewModel.Loaded)
            {
                var image = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
                if (image != null)
                    await yPImageViewModel.SetImage(image);
            }
            CurrentImage = yPImageViewModel;
        }

        /// <summary>
        /// Label-like types keep the Text set by references or settings; every other type shows the
        /// masked Value.
        /// </summary>
        public void UpdateDisplayValue()
        {
            switch (Type)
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

        /// <summary>
        /// Runs OnSetValue first so a script can adjust Value, then turns the scaled Value back
        /// into a raw number, truncates it and writes it into YPValue, returning that same object.
        /// Example with measured 0–4095, engineering 0–100, Min 0 and Max 100: Value 50 gives
        /// 2047.5, which becomes 2047.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);

            double newValueAsDouble = GetUncalculatedValue(this.Value);
            int newValueAsInt = (int)newValueAsDouble;
            var result = YPValue;
            result.SetValue(newValueAsInt);
            return result;
        }

        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
                return GetPropertyValue(propertyName);
            else if (ParentComponent != null)
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            return null;
        }

        #region Masker

        /// <summary>
        /// Passed to YPAddressValue.GetValue to choose how the raw value is decoded.
        /// </summary>
        private int Format { get; set; }

        /// <summary>
        /// Placeholders '#' or '*' before the first other character count toward preCount and those
        /// after it toward secCount; every other character becomes the separator, so the last one
        /// seen wins. "###.##" gives 3, 2 and '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool secondpart = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if(string.IsNullOrWhiteSpace(Masker))
                return;

            for (int pos = 0; pos < Masker.Length; pos++)
            {
                char ch = Masker[pos];
                if (ch == '#' || ch== '*')
                {
                    if (secondpart)
                        secCount++;
                    else
                        preCount++;
                }
                else
                {
                    seperator = ch;
                    secondpart = true;
                }
            }
        }

        /// <summary>
        /// Treats the value as a fixed-point number with secCount implied decimals. With mask
        /// "###.##", 12345 becomes floor 123 and remainder 45, and the format "{0:000}{1}{2:00}"
        /// yields "123.45"; -12345 gives "-123.45". Without decimals "###" pads 7 to "007", and
        /// without a mask the value is printed in the current culture.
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
                double devider = Math.Pow(10, secCount);
                double tempValue = value/devider;
                bool negative = tempValue < 0;
                if (tempValue < 0)
                    tempValue *= -1;
                double floor = Math.Floor(tempValue);
                // The remainder is taken from the absolute value, so the sign shows only once,
                // through the prefix.
                double numberLeft = Math.Floor(Math.Abs(value)- floor*devider);
                return (negative ? "-" : "") +
                    string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", floor, seperator, numberLeft);
            }
            else
                return string.Format("{0" + GetZeros(preCount) + "}", value);

        }

        /// <summary>
        /// Builds the format suffix: 3 gives ":000", and 0 gives nothing, which leaves the value
        /// unpadded.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
                return string.Empty;
            string res = ":";
            for (int index = 0; index < count; index++)
                res += "0";
            return res;
        }

        /// <summary>
        /// Keeps only digits and minus signs, so group separators, units and spaces are dropped
        /// before parsing.
        /// </summary>
        public string StripString(string value)
        {
            return new string(value.Where(c => Char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue: "123.45" with mask "###.##" splits into "123" and "45", is
        /// rejoined with the current culture's decimal separator, parses to 123.45 and is
        /// multiplied by 100 to 12345. Only the first two parts of the split are used, and blank
        /// input returns false with 0.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue=0;
                return false;
            }

            int preCount, secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            string[] seperateValue = value.Split(seperator);
            bool result = double.TryParse(seperateValue.Length > 1 ?
                String.Format("{0}{1}{2}", StripString(seperateValue[0]),System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(seperateValue[1])) :
                    StripString(value), out newValue);
            if (result && secCount > 0)
            {
                double devider = Math.Pow(10, secCount);
                newValue = newValue * devider;
            }
            return result;
        }

        #endregion

        #region Calculated Values

        /// <summary>
        /// The four points define the raw-to-engineering line; with both measured points equal (0
        /// by default) no scaling happens.
        /// </summary>
        private double MeasuredValue1 { get; set; }

        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }

        private double EngineeringValue2 { get; set; }

        /// <summary>
        /// Maps MeasuredValue1 to EngineeringValue1 and MeasuredValue2 to EngineeringValue2 on a
        /// straight line: with 0–4095 mapped to 0–100, a raw 2048 becomes about 50.01.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double newValue = value;
            if (this.MeasuredValue2 - this.MeasuredValue1 != 0)
            {
                newValue = this.EngineeringValue1 + ((newValue - this.MeasuredValue1) * ((this.EngineeringValue2 - this.EngineeringValue1) / (this.MeasuredValue2 - this.MeasuredValue1)));
            }
            return newValue;
        }

        /// <summary>
        /// Inverse of GetCalculatedValue, but it first clamps to Min and Max; both must be set
        /// whenever scaling is configured, because left at 0 they turn every value into 0 before
        /// the conversion.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            double newValue = Input;
            if (EngineeringValue2 - EngineeringValue1 != 0)
            {
                if (newValue > Max)
                {
                    newValue = Max;
                }
                if (newValue < Min)
                {
                    newValue = Min;
                }
                newValue = MeasuredValue1 + ((newValue - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return newValue;
        }

        #endregion

        #region Converted Properties

        /// <summary>
        /// Set from "inverse" and readable by derived classes; nothing in this class applies it to
        /// the value.
        /// </summary>
        protected bool IsInverse { get; set; }

        /// <summary>
        /// Passed with Format to decode the raw value, and settable from "swapmsblsb".
        /// </summary>
        private bool SwapMsbLsb { get; set; }

        #endregion Converted Properties

        /// <summary>
        /// Set from "bitnr" and overridable; this class only stores it and reports it back.
        /// </summary>
        protected virtual int BitNr { get; set; }

        /// <summary>
        /// Fixed by the constructor argument; see UpdateValue.
        /// </summary>
        private bool UpdateOnSetValue;

        /// <summary>
        /// False until a value arrives after construction, SetDefault or an address change; while
        /// false, other components reading this one are queued.
        /// </summary>
        private bool ValueKnown;
        /// <summary>
        /// Digit mask that drives GetDisplayValue and TryGetOriginalValue; blank means no
        /// formatting.
        /// </summary>
        private string Masker { get; set; }

        /// <summary>
        /// Each component appears at most once, since GetComponentValue checks Contains before
        /// enqueuing.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

        /// <summary>
        /// Each instance owns its own interpreter, and every script runs with this component as its
        /// context.
        /// </summary>
        private LuaInterpreter luaInterpreter = new LuaInterpreter();

        public bool SetComponentAddress(string component, string newAddress)
        {
            // A new or differing address, as judged by YPAddress.Equals against the string, marks
            // the value unknown so that readers queue until the next SetValue.
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
                ValueKnown = false;
            
            if (Name.Equals(component))
            {
                // Without an address a new YPAddress is built using BaseAddress.BaseTypeWord and
                // counts as changed; otherwise the existing object is updated in place and true is
                // returned only if it differed.
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;
                }
                else 
                {
                    bool changed = !Address.Equals(newAddress);
                    Address.SetAddress(newAddress);
                    return changed;
                }
            }
            else if (ParentComponent != null)
                return ParentComponent.SetComponentAddress(component, newAddress);
            else
                return false;
        }

        /// <summary>
        /// Releases only the animation timer; the value change handler stays attached to YPValue.
        /// </summary>
        public virtual void Dispose()
        {
            AnimateTimer?.Dispose();
        }
    }


}
