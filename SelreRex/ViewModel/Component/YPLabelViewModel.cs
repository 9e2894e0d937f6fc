/*
 * Backs a positioned, label-like screen component whose layout, font, colour, visibility and
 * script settings arrive as string key/value pairs through SetComponent and SetProperties, and are
 * read back by the same lowercased keys. Readings arrive as YPAddressValue objects through
 * SetValue or their own change event. Each reading flows through UpdateValue: it is decoded,
 * passed to the OnGetValue Lua script, scaled linearly from the measured range to the engineering
 * range and, when enabled, formatted into Text with the mask. GetValue runs the reverse path: the
 * OnSetValue script runs, Value is clamped and unscaled, and the result is written into the
 * address value. Components form a chain through ParentComponent, so a name-addressed call is
 * handled here when the name matches and otherwise passed up. Components that read this one's
 * value are queued, and their value scripts rerun after each update.
 */
using DataLibrary.Common;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    /// <summary>
    /// Holds layout, font, colour and visibility state for binding, plus the address value, scaling
    /// settings and scripts that turn a raw reading into display Text.
    /// </summary>
    public class YPLabelViewModel : BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent
    {
        #region IYPBaseViewModel
        #region property
        #region member variables

        private int _Height;
        private int _Width;
        private int _Top;
        private int _Left;
        private int _Index;

        #endregion

        private bool _IsTransparent;
        private bool _IsEnabled;
        private string _BackgroundColor;
        private string _ComponentColor;
        private string _Text;
        private YPAddressValue _YPValue;
        /// <summary>
        /// SetComponent assigns ScreenData and ComponentData together. ComponentData must be set
        /// before SetDefault, which reapplies its properties and base address.
        /// </summary>
        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;
        #region Font Property's
        private string _Font;
        private bool _FontWeight;
        private double _FontSize;
        private int _TextAlignment;
        private string _FontColor;

        public string Font
        {
            get
            {
                return _Font;
            }

            set
            {
                Set(ref _Font, value);
            }
        }

        public bool FontWeight
        {
            get
            {
                return _FontWeight;
            }

            set
            {
                Set(ref _FontWeight, value);
            }
        }

        public double FontSize
        {
            get
            {
                return _FontSize;
            }

            set
            {
                Set(ref _FontSize, value);
            }
        }

        public int TextAlignment
        {
            get
            {
                return _TextAlignment;
            }

            set
            {
                Set(ref _TextAlignment, value);
            }
        }

        public string FontColor
        {
            get
            {
                return _FontColor;
            }

            set
            {
                Set(ref _FontColor, value);
            }
        }
        #endregion
        public Guid ChildAddress
        {
            get;
            set;
        }
        /// <summary>
        /// Guid.Empty until SetComponent supplies ComponentData.
        /// </summary>
        public Guid ComponentID
        {
            get { return (ComponentData != null) ? ComponentData.ID : Guid.Empty; }
        }

        /// <summary>
        /// LocalVars and Values return the arrays themselves, so callers can write elements
        /// directly, and such writes raise no change notification.
        /// </summary>
        public double[] LocalVars
        {
            get
            {
                return _LocalVar;
            }
        }

        public double[] Values
        {
            get
            {
                return _Values;
            }
        }

        /// <summary>
        /// Maps to index 5, the last slot of the six-element _LocalVar array.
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
        /// Only components of Type "YPScript" report this count through GetValueCnt. It bounds
        /// which Values slots GetValue(nr) can read.
        /// </summary>
        public int ValueCnt
        {
            get
            {
                return _ValueCnt;
            }

            set
            {
                _ValueCnt = value;
            }
        }

        /// <summary>
        /// Seeds the address value that YPValue returns while none has been assigned. It is set by
        /// the "value" property key, not by Value itself.
        /// </summary>
        public int DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// The getter never returns null. With no value assigned, it builds a new YPAddressValue
        /// from DefaultValue on every read, so changes made to that instance are not kept. HasValue
        /// checks the backing field for that reason.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                return _YPValue == null ? new YPAddressValue(DefaultValue) : _YPValue;
            }

            set
            {
                _YPValue = value;
            }
        }

        /// <summary>
        /// _Values[0] is the backing store. Without an assigned address value, each read copies the
        /// first element of the DefaultValue-based instance into _Values[0] before returning it.
        /// Once an address value exists, the number last written by UpdateValue or a caller is
        /// returned.
        /// </summary>
        public virtual double Value
        {
            get
            {
                if (!HasValue)
                {
                    _Values[0] = YPValue.Values[0];
                }
                return _Values[0];
            }

            set
            {
                Set(ref _Values[0], value);
            }
        }
        /// <summary>
        /// Indicates whether the component is enabled
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                Set(ref _IsEnabled, value);
            }
        }

        /// <summary>
        /// True once SetValue has stored an address value in the backing field.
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

        public YPAddress Address
        {
            get;
            set;
        }
        #endregion

        public bool IsTransparent
        {
            get
            {
                return _IsTransparent;
            }
            set
            {
                // Set returns true only on an actual change, so BackgroundColor listeners are
                // notified only when transparency flips; the BackgroundColor getter depends on
                // this flag.
                if (Set(ref _IsTransparent, value))
                    RaisePropertyChanged("BackgroundColor");
            }
        }
        public string BackgroundColor
        {
            get
            {
                // While transparent, the getter reports the fully transparent "#00000000" but
                // keeps the stored colour, which reappears when IsTransparent is cleared.
                return IsTransparent ? "#00000000" : _BackgroundColor;
            }
            set { Set(ref _BackgroundColor, value); }
        }
        public string ComponentColor
        {
            get { return _ComponentColor; }
            set { Set(ref _ComponentColor, value); }
        }

        public virtual string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                Set(ref _Text, value);
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// Setting only fills Text while it is blank, so a "caption" key never overwrites text
        /// already set, but a later "text" key still replaces a caption.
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

        public IYPBaseViewModel ParentComponent
        {
            get;
            set;
        }
        public int Orientation
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string GroupName
        {
            get;
            set;
        }
        public int Height
        {
            get { return _Height; }
            set { Set(ref _Height, value); }
        }

        public int Width
        {
            get { return _Width; }
            set { Set(ref _Width, value); }
        }

        public int Top
        {
            get { return _Top; }
            set { Set(ref _Top, value); }
        }
        public int Left
        {
            get { return _Left; }
            set { Set(ref _Left, value); }
        }
        public int Index
        {
            get { return _Index; }
            set
            {
                Set(ref _Index, value);
            }
        }

        /// <summary>
        /// The component's own visibility flag; IsVisible may still report false through the group.
        /// </summary>
        private bool _IsVisible = true;
        private bool _IsAddressEnabled = true;

        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set { Set(ref _IsAddressEnabled, value); }
        }

        /// <summary>
        /// Returns true if component should be shown
        /// </summary>
        public bool IsVisible
        {
            // When GroupName is set, that name is resolved through GetPropertyValue on this
            // component and then its parents. A false "visible" answer hides this component
            // regardless of its own flag. A null answer, meaning no component of that name, falls
            // back to the own flag. The cast expects the group to answer with a bool, as the
            // "visible" key does here.
            get
            {
                if (string.IsNullOrWhiteSpace(GroupName))
                {
                    return _IsVisible;
                }
                object isVisibleResult = GetPropertyValue(GroupName, "visible");
                if (isVisibleResult == null)
                {
                    return _IsVisible;
                }

                if (!((Boolean)isVisibleResult))
                {
                    return false;
                }
                return _IsVisible;
            }
            set
            {
                // Only a real change on a component of Type "YPLevel" that has a parent notifies
                // the parent through ParentPropertyChanged. Type must be set when a parent exists,
                // because Equals is called on it.
                if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
                {
                    ParentComponent.ParentPropertyChanged(Name, "IsVisible");
                }
            }
        }
        /// <summary>
        /// Gets Min Value for use in component calculation
        /// </summary>
        public virtual int Min { get; set; }
        /// <summary>
        /// Gets Max Value for use in component calculation
        /// </summary>
        public virtual int Max { get; set; }
        /// <summary>
        /// Get This Values script
        /// </summary>
        public string OnGetValue { get; set; }
        /// <summary>
        /// Set This Values script
        /// </summary>
        public string OnSetValue { get; set; }
        /// <summary>
        /// Timer script
        /// </summary>
        public string OnTimerValue { get; set; }

        public bool TimerDisabled { get; set; }



        /// <summary>
        /// Set by SetDefault so that the next SetValue(item) refreshes even when the item equals
        /// the current value. That call clears the flag again.
        /// </summary>
        private bool DefaultSet { get; set; }


        /// <summary>
        /// Format used to read the address value
        /// </summary>
        private int Format { get; set; }
        /// <summary>
        /// Use the value or the inverse of the value for presentation and display, Default=false
        /// </summary>
        protected bool IsInverse { get; set; }

        /// <summary>
        /// Use the bit nr of the value as the indicator for display
        /// </summary>
        protected virtual int BitNr { get; set; }
        /// <summary>
        /// Measured Value used in the value calculation
        /// </summary>
        private double MeasuredValue1 { get; set; }

        /// <summary>
        /// Measured Value used in the value calculation
        /// </summary>
        private double MeasuredValue2 { get; set; }

        /// <summary>
        /// Engineering Value used in the value calculation
        /// </summary>
        private double EngineeringValue1 { get; set; }

        /// <summary>
        /// Engineering Value used in the value calculation
        /// </summary>
        private double EngineeringValue2 { get; set; }

        /// <summary>
        /// Swap the most and least significant bytes when reading the value
        /// </summary>
        private bool SwapMsbLsb { get; set; }

        /// <summary>
        /// Masker to use when displaying value's
        /// </summary>
        private string Masker { get; set; }
        #endregion

        #region Member variables
        #region Script engine
        /// <summary>
        /// Components that read this one's value through GetComponentValue, kept without
        /// duplicates. Each has RunValueScript called after every update in SetValue. Entries are
        /// never removed in this class.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }
        /// <summary>
        /// One interpreter per component, used by RunScript with this component passed to Execute.
        /// </summary>
        private LuaInterpreter luaInterpreter = new LuaInterpreter();
        #endregion
        #endregion

        #region Member variables (script)
        /// <summary>
        /// Member Variables (Math and Multi Bit)
        /// </summary>
        private double[] _Values = new double[10];
        /// <summary>
        /// Member Variables
        /// </summary>
        private double[] _LocalVar = new double[6];
        /// <summary>
        /// Member Variables (Math and Multi Bit)
        /// </summary>
        private int _ValueCnt = 1;
        #endregion

        /// <summary>
        /// updateOnSet decides whether UpdateValue also rewrites Text through UpdateDisplayValue.
        /// In design mode, Value is written directly before any address value exists.
        /// </summary>
        public YPLabelViewModel(bool updateOnSet = true)
        {
            IsEnabled = true;
            TimerDisabled = false;
            DefaultSet = false;
            DefaultValue = 0;
            MeasuredValue1 = 0;
            MeasuredValue2 = 0;
            EngineeringValue1 = 0;
            EngineeringValue2 = 0;
            SwapMsbLsb = false;
            UpdateOnSetValue = updateOnSet;

            CallWhenValueKnown = new Queue<IScriptComponent>();
            if (IsInDesignMode)
                Value = 500;
        }


        /// <summary>
        /// Type and Index are taken from the component record first. Every property pair then goes
        /// through SetProperty in order, so a "type" or "index" pair overrides them. Unknown keys
        /// are ignored because the SetProperty result is discarded, while parse failures throw out
        /// of this loop.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (KeyValuePair<string, string> pair in component.Properties)
            {
                SetProperty(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Routes a property write by component name: it is applied here on a match and otherwise
        /// passed up the parent chain. At the root, with no match, it is broadcast as a
        /// SetPropertyMessage over the default Messenger.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name))
            {
                SetProperty(element, value);
                return;
            }
            else if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
            }
            else
            {
                Messenger.Default.Send(new SetPropertyMessage(component, element, value));
            }
        }

        /// <summary>
        /// Same routing as OnSetProperty, but returns false at the root instead of broadcasting.
        /// True is returned on a name match even when SetProperty did not know the key.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }

            return (ParentComponent != null) ? ParentComponent.SetPropertyValue(componentName, propertyName, value) : false;
        }

        /// <summary>
        /// Keys match case-insensitively through ToLower, and the result is false only for an
        /// unlisted key. Integer and font.size values are parsed with the current culture and throw
        /// on bad input. The measured and engineering values use the invariant culture, so "1.5"
        /// always reads as one and a half.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool returnValue = true;
            switch (name.ToLower())
            {
                // Sets DefaultValue, which only feeds Value while no address value has been
                // assigned.
                case "value":
                    DefaultValue = Int32.Parse(value);
                    break;
                case "height":
                    Height = Int32.Parse(value);
                    break;
                case "width":
                    Width = Int32.Parse(value);
                    break;
                case "top":
                    Top = Int32.Parse(value);
                    break;
                case "left":
                    Left = Int32.Parse(value);
                    break;
                case "index":
                    Index = Int32.Parse(value);
                    break;
                case "name":
                    Name = value;
                    break;
                case "caption":
                    Caption = value;
                    break;
                // Colours starting with "#" are stored as given. Any other string is looked up
                // with ColorTranslator.GetColor and stored in its HTML form. "color" and
                // "backgroundcolor" both write BackgroundColor.
                case "color":
                    BackgroundColor = value.StartsWith("#") ? value : ColorTranslator.ToHtml(ColorTranslator.GetColor(value));
                    break;
                case "componentcolor":
                    ComponentColor = value.StartsWith("#") ? value : ColorTranslator.ToHtml(ColorTranslator.GetColor(value));
                    break;
                case "backgroundcolor":
                    BackgroundColor = value.StartsWith("#") ? value : ColorTranslator.ToHtml(ColorTranslator.GetColor(value));
                    break;
                case "type":
                    Type = value;
                    break;
                case "text":
                    Text = value;
                    break;
                case "font.size":
                    FontSize = Double.Parse(value);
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
                    TextAlignment = Int32.Parse(value);
                    break;
                case "groupname":
                    GroupName = value;
                    break;
                case "orientation":
                    Orientation = Int32.Parse(value);
                    break;
                case "addressenabled":
                    IsAddressEnabled = value.Parse();
                    break;
                case "min":
                    Min = Int32.Parse(value);
                    break;
                case "max":
                    Max = Int32.Parse(value);
                    break;
                case "inverse":
                    IsInverse = value.Parse();
                    break;
                case "swapmsblsb":
                    SwapMsbLsb = value.Parse();
                    break;
                case "bitnr":
                    BitNr = Int32.Parse(value);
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
                    Format = Int32.Parse(value);
                    break;
                // Script texts are only stored here; RunScript executes OnGetValue from
                // UpdateValue and OnSetValue from GetValue.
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
                case "font.name":
                    Font = value;
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                default:
                    returnValue = false;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the property of the component named component, searching this one and then the
        /// parent chain. Returns null when no component in the chain has that name.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            return Name.Equals(component) ? GetPropertyValue(property) : ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Reading counterpart of SetProperty using the same lowercased keys, with "font.height" as
        /// an extra alias for FontSize. "color" returns the BackgroundColor getter, so it reads
        /// "#00000000" while transparent, and "value" goes through the Value getter. Keys not
        /// listed return null.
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
                case "font.name":
                    return Font;

            }
            return null;
        }

        /// <summary>
        /// Called by a child whose IsVisible changes. It does nothing here and is virtual so a
        /// subclass can react.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {

        }

        /// <summary>
        /// Never answers itself: the request goes straight to the parent, and null is returned at
        /// the root.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            return (ParentComponent != null) ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
        }

        #region Scripts
        /// <summary>
        /// Only "YPScript" components expose more than one value. Every other type reports 1, so
        /// GetValue(nr) reaches only Value.
        /// </summary>
        public int GetValueCnt()
        {
            return Type.Equals("YPScript") ? ValueCnt : 1;
        }

        /// <summary>
        /// nr is 1-based. With ValueCnt 3 on a "YPScript" component, nr 2 returns Values[1]. nr 0,
        /// nr 4, or any nr on another type falls back to Value, whose store is Values[0].
        /// </summary>
        public double GetValue(int nr)
        {
            return (nr > 0 && GetValueCnt() >= nr) ? Values[nr - 1] : Value;
        }

        public void ShowForm(string formName)
        {
            Messenger.Default.Send(new ShowFormMessage(formName));
        }

        /// <summary>
        /// Only broadcasts a CloseFormMessage with false; a null formName, the default, is sent as
        /// is.
        /// </summary>
        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send(new CloseFormMessage(formName, false));
        }

        /// <summary>
        /// Called for components queued in CallWhenValueKnown; runs OnGetValue against the current
        /// Value.
        /// </summary>
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        protected void RunScript(string script)
        {
            // Does nothing while the component is disabled or the script is blank. Any exception
            // from the Lua run is caught and sent as a ServiceScriptExceptionEvent with this name,
            // the parent name and the script, so callers such as UpdateValue continue afterwards.
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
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
        /// Creates an address value if none is held, writes newValue into it, then passes the same
        /// object to SetValue(item, true). Since item then equals YPValue, the true flag is what
        /// forces the update.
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
        /// Requires ComponentData from SetComponent. Resets a held value to 0, reapplies the stored
        /// properties and base address, then sets DefaultSet so the following SetValue(item)
        /// updates even if item matches.
        /// </summary>
        public virtual void SetDefault()
        {
            if (HasValue)
            {
                SetValue(0);
            }
            SetProperties(ComponentData);
            Address = ComponentData.BaseAddress;
            DefaultSet = true;
        }

        private bool UpdateOnSetValue;
        /// <summary>
        /// updateValue starts true when no value is held or the item differs. The change handler
        /// moves from the old object to the new one before the update, so only the current value's
        /// OnValueChanged drives UpdateValue. After an update, every queued dependent reruns its
        /// value script once this component's Value is final.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            bool updateValue = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                DefaultSet = false;
                updateValue = true;
            }
            if (YPValue != null)
            {
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            }

            YPValue = item;
            if (YPValue != null)
            {
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            }
            if (updateValue || update)
            {
                UpdateValue();

                foreach (IScriptComponent component in CallWhenValueKnown)
                {
                    component.RunValueScript();
                }
            }
        }

        private void UpdateValue()
        {
            // Order matters. The raw reading decoded with Format and SwapMsbLsb is stored in Value
            // first. OnGetValue then runs and may read or change that raw Value, and only
            // afterwards is the result scaled by GetCalculatedValue. Text is refreshed last, and
            // only when UpdateOnSetValue is true.
            Value = YPValue.GetValue(Format, SwapMsbLsb);
            RunValueScript();
            Value = GetCalculatedValue(Value);
            if (UpdateOnSetValue)
                UpdateDisplayValue();
        }

        /// <summary>
        /// Raised by the held address value itself, so changes made in that object flow through the
        /// same UpdateValue path.
        /// </summary>
        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        /// <summary>
        /// Stores both records, takes the base address, then applies the component's properties; it
        /// must run before SetDefault.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;

            SetProperties(ComponentData);
        }


        /// <summary>
        /// Name-routed form of SetValue(int). With no match and no parent, the call is dropped.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
            }
            else if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
            }
        }

        /// <summary>
        /// When this component is the target and the caller is another component, the caller is
        /// queued so its value script reruns after this value updates. Self-calls return the scaled
        /// Value. Other callers get GetValue() read back through Format and SwapMsbLsb, which runs
        /// OnSetValue and converts Value back to the raw scale. No match at the root returns 0.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if (!CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                    CallWhenValueKnown.Enqueue(caller);

                return caller.Equals(this) ? Value : GetValue().GetValue(Format, SwapMsbLsb);
            }
            else
            {
                return (ParentComponent != null) ? ParentComponent.GetComponentValue(targetName, caller) : 0;
            }
        }

        public void UpdateDisplayValue()
        {
            // Types in the first group keep Text as set by properties or scripts. All other types
            // show Value formatted through the mask.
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
        /// Runs OnSetValue, converts Value back to raw with GetUncalculatedValue, and truncates it
        /// toward zero with the Int32 cast (12.9 becomes 12) before writing it into the address
        /// value. With no value held, YPValue yields a new instance from DefaultValue, so the write
        /// lands only in that returned object.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);
            double value = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((Int32)value);
            return result;
        }

        /// <summary>
        /// Same routing as GetPropertyValue(component, property), written with explicit branches;
        /// returns null when nothing in the chain matches.
        /// </summary>
        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
            {
                return GetPropertyValue(propertyName);
            }
            else if (ParentComponent != null)
            {
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            }
            return null;
        }

        /// <summary>
        /// Scans the mask. Each '#' or '*' counts as a digit, before or after the separator. Any
        /// other character becomes the separator and switches counting to the second part, with the
        /// last such character winning. Mask "###.##" yields 3, 2 and '.', and a blank mask yields
        /// 0, 0 and '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {

            bool secondPart = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return;
            }
            for (int i = 0; i < Masker.Length; i++)
            {
                char charValue = Masker[i];

                switch (charValue)
                {
                    case '#':
                    case '*':
                        if (secondPart)
                            secCount++;
                        else
                            preCount++;
                        break;
                    default:
                        seperator = charValue;
                        secondPart = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The value is treated as a fixed-point integer with secondPartCount implied decimals.
        /// With mask "###.##" and value -12345, displayValue is 123.45 once the sign is removed,
        /// preSeperator is 123 and afterSeperator is floor(12345 - 12300) = 45. The format
        /// "{0:000}{1}{2:00}" then gives "-123.45". Without a second part, mask "####" shows 42 as
        /// "0042", and a blank mask prints the plain number.
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return string.Format("{0}", value);
            }
            int preSeperatorCount, secondPartCount;
            char seperator;
            GetCounts(out preSeperatorCount, out secondPartCount, out seperator);
            if (secondPartCount > 0)
            {
                double decimals = Math.Pow(10, secondPartCount);
                double displayValue = value / decimals;
                bool negative = displayValue < 0;
                if (displayValue < 0)
                {
                    displayValue *= -1;
                }
                double preSeperator = Math.Floor(displayValue);
                double afterSeperator = Math.Floor(Math.Abs(value) - (preSeperator * decimals));
                return (negative ? "-" : "") + string.Format("{0" + GetZeros(preSeperatorCount) + "}{1}{2" + GetZeros(secondPartCount) + "}", preSeperator, seperator, afterSeperator);
            }
            return string.Format("{0" + GetZeros(preSeperatorCount) + "}", value);
        }

        /// <summary>
        /// Builds the custom format suffix that pads with leading zeros, such as ":000" for 3; 0
        /// gives no suffix.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
            {
                return "";
            }
            string zeros = ":";
            for (int i = 0; i < count; i++)
            {
                zeros += "0";
            }
            return zeros;
        }

        /// <summary>
        /// Keeps only digits and '-', so "1,234" becomes "1234", and a minus sign is kept wherever
        /// it appears.
        /// </summary>
        public string StripString(string value)
        {

            return new string(value.Where(c => Char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary>
        /// Inverse of GetDisplayValue. The input is split on the mask separator, and the first two
        /// parts are each stripped to digits and '-'. They are rejoined with the current culture's
        /// decimal separator because double.TryParse here uses the current culture. With mask
        /// "###.##", "123.45" parses to 123.45 and is scaled by 100 to 12345. Blank input gives
        /// false and 0.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue = 0;
                return false;
            }
            string[] values;
            int preSeperatorCount, secondPartCount;
            char seperator;
            GetCounts(out preSeperatorCount, out secondPartCount, out seperator);

            values = value.Split(seperator);
            bool parseResult = double.TryParse(values.Length > 1 ? string.Format("{0}{1}{2}", StripString(values[0]), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StripString(values[1])) : StripString(value), out newValue);
            if (!parseResult)
            {
                return false;
            }
            if (secondPartCount > 0)
            {
                double decimals = Math.Pow(10, secondPartCount);
                newValue *= decimals;
            }
            return parseResult;
        }

        /// <summary>
        /// Calculates a value based on the MeasuredValue1,2 and EngineeringValue1,2
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <returns>Converted value</returns>
        private double GetCalculatedValue(double value)
        {
            double returnValue = value;
            // Maps along the straight line through (MeasuredValue1, EngineeringValue1) and
            // (MeasuredValue2, EngineeringValue2). With 0–4095 measured mapped onto 0–100, a raw
            // 2048 gives about 50.01. Equal measured values leave the input unchanged, which
            // avoids a division by zero.
            if ((MeasuredValue2 - MeasuredValue1) != 0)
            {
                returnValue = EngineeringValue1 + ((returnValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
            }
            return returnValue;
        }

        /// <summary>
        /// Calculates back the raw value base on the MeasuredValue1,2 and EngineeringValue1,2
        /// </summary>
        /// <param name="Input">Value to convert</param>
        /// <returns>Converted value</returns>
        private double GetUncalculatedValue(double Input)
        {
            double Output = Input;
            // The input is clamped and mapped back along the same line only when the engineering
            // span is non-zero. Clamping goes first to Max, then to Min, so with Min and Max both
            // left at 0 every such value clamps to 0. With 0–4095 onto 0–100 and Max 100, 50 maps
            // back to 2047.5, which GetValue truncates to 2047.
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (Output > Max)
                {
                    Output = Max;
                }
                if (Output < Min)
                {
                    Output = Min;
                }
                Output = MeasuredValue1 + ((Output - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return Output;
        }



        #endregion
        /// <summary>
        /// Matches by name, otherwise defers to the parent, and returns false at the root. With no
        /// address yet, a new YPAddress using BaseAddress.BaseTypeWord is created and true is
        /// returned. Otherwise the result is computed before SetAddress, so it compares against the
        /// address as it was before the change.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;
                }
                bool changed = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);
                return changed;
            }

            return (ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress));
        }

        /// <summary>
        /// Empty here and virtual, so subclasses can add their own release steps.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
