/*
 * Holds one display component's device value and turns it into what the screen shows: a level fill
 * fraction, masked text, and a chosen colour, image or text reference. SetComponent loads the
 * stored properties and picks the first reference. After that, each new YPAddressValue passed to
 * SetValue is scaled linearly from measured to engineering units, runs the OnGetValue Lua script,
 * refreshes Text, switches or animates references by value, and raises notices for the level
 * heights. Name-based property, value and address requests are answered when the name matches and
 * otherwise passed up the ParentComponent chain, with the Messenger used at the root. GetValue
 * reverses the scaling to give a raw value for writing back to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using NLua;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;
using System.Globalization;
using System.Threading;

namespace TorvoLia.ViewModel.Component
{
    /// <summary>
    /// Each instance is one node in a tree of components linked through ParentComponent, and many
    /// public methods compare a component name with Name to decide whether to answer or forward.
    /// </summary>
    public class YPLevelSetPointIndicatorViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        private int _LevelParentHeight;

        private int _LevelParentWidth;

        protected YPReference _CurrentReference;

        private YPImageViewModel _CurrentImage;
        private System.Timers.Timer AnimateTimer;
        private int _Height;
        private int _Width;
        private int _Top;
        private int _Left;

        private int _Index;

        private bool _IsTransparent;
        private bool _IsEnabled;
        private string _BackgroundColor;

        private string _ComponentColor;

        private string _Text;

        private YPAddressValue _YPValue;

        protected YPStationScreen ScreenData;

        protected YPStationComponent ComponentData;

        private string _Font;

        private bool _FontWeight;

        private double _FontSize;

        private int _TextAlignment;

        private string _FontColor;

        /// <summary>
        /// One interpreter per component; RunScript executes scripts with this instance passed as
        /// the script context.
        /// </summary>
        private readonly LuaInterpreter luaInterpreter = new LuaInterpreter();

        private int _Min;

        private int _Max;

        /// <summary>
        /// Set from the constructor argument; when true, every recomputation of Value in
        /// UpdateValue also rewrites Text.
        /// </summary>
        private bool UpdateOnSetValue;

        /// <summary>
        /// Stays false until a value arrives after construction, SetDefault or an address change;
        /// while false, other components that read this value are queued in CallWhenValueKnown.
        /// </summary>
        private bool ValueKnown;

        /// <summary>
        /// Slot 0 backs Value; for the YPScript type, SetValue copies every received value into
        /// consecutive slots and GetValue(nr) reads them back by a 1-based number.
        /// </summary>
        private double[] _Values = new double[10];
        /// <summary>
        /// Six local slots that scripts can use; the LocalVar property maps to the last slot, index
        /// 5.
        /// </summary>
        private double[] _LocalVar = new double[6];
        private int _ValueCnt = 1;
        private bool _IsVisible = true;
        private bool _IsAddressEnabled = true;

        /// <summary>
        /// Position of Value between Min and Max, clamped to 0..1; with Min 0 and Max 1000, a Value
        /// of 250 gives 0.25 and a Value of 1500 gives 1.
        /// </summary>
        public double ValuePercent
        {
            get
            {
                double result =  (Value - Min) / ((double)Max - (double)Min);
                if (result > 1.0)
                    result = 1;
                if (result < 0.0)
                    result = 0.0;

                return result;
            }
        }

        /// <summary>
        /// Fill height of the component itself; with Height 400 and ValuePercent 0.25 this is 100.
        /// </summary>
        public double LevelHeight
        {
            get
            {
                return Height * ValuePercent;
            }
        }

        /// <summary>
        /// Size of the level this indicator belongs to, supplied through
        /// LevelComponentPropertyMessage rather than through SetProperty.
        /// </summary>
        public int LevelParentHeight
        {
            get { return _LevelParentHeight; }
            set { Set(ref _LevelParentHeight, value); }
        }

        public int LevelParentWidth
        {
            get { return _LevelParentWidth; }
            set { Set(ref _LevelParentWidth, value); }
        }

        /// <summary>
        /// Same fraction as LevelHeight, applied to the parent level's height so that an indicator
        /// lines up with the level it marks.
        /// </summary>
        public double LevelIndicatorHeight
        {
            get
            {
                return LevelParentHeight * ValuePercent;
            }
        }
        /// <summary>
        /// Reads ComponentData, so it can only be used after SetComponent; value-driven reference
        /// switching happens only when more than one reference exists.
        /// </summary>
        public bool CanChangeReference
        {
            get
            {
                return ComponentData.References.Count > 1;
            }
        }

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
        /// Acts only when the reference actually changes, because the Set call returns false for
        /// the same reference, so repeated values do not reload images or rewrite text.
        /// </summary>
        private void SetCurrent(YPReference current)
        {
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                // A null reference clears the text only for label and combo box types; every other
                // type keeps its current display.
                if (current == null)
                {
                    if (Type == "YPTextLabel" || Type == "YPComboBox")
                    {
                        Text = "";
                    }

                    return;
                }

                // Each reference kind updates a different output: images load asynchronously,
                // colours only raise a notice for CurrentColor, and text references overwrite
                // Text.
                if (current is YPImageReference)
                {
                    SetCurrentImage(current as YPImageReference);
                }
                else if (current is YPColorReference)
                {

                    RaisePropertyChanged("CurrentColor");
                }
                else if (current is YPTextReference)
                {

                        Text = ((YPTextReference)current).Text;

                }
            }
        }

        /// <summary>
        /// Null unless the current reference is a colour reference, so bindings fall back to their
        /// own default for image or text references.
        /// </summary>
        public string CurrentColor
        {
            get
            {
                if (CurrentReference != null && CurrentReference is YPColorReference)
                {
                    return ((YPColorReference) CurrentReference).Color;
                }
                else
                {
                    return null;
                }
            }
        }

        public YPImageViewModel CurrentImage
        {
            get { return _CurrentImage; }
            set {Set(ref _CurrentImage, value);}
        }

        /// <summary>
        ///     Enabled = System.Timer.Enabled, used by the animate component
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        ///     Interval = System.Timer.Interval, used by the animate component
        /// </summary>
        public int Interval { get; set; }

        public string Font
        {
            get { return _Font; }
            set {Set(ref _Font, value); }
        }

        public bool FontWeight
        {
            get { return _FontWeight; }
            set { Set(ref _FontWeight, value); }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                Set(ref _FontSize, value);
            }
        }

        public int TextAlignment
        {
            get { return _TextAlignment; }
            set { Set(ref _TextAlignment, value); }
        }

        public string FontColor
        {
            get { return _FontColor; }

            set {Set(ref _FontColor, value); }
        }

        public Guid ChildAddress { get; set; }

        /// <summary>
        /// Guid.Empty until SetComponent has supplied the component data.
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

        public double[] LocalVars
        {
            get { return _LocalVar; }
        }

        public double[] Values
        {
            get { return _Values; }
        }

        public double LocalVar
        {
            get { return LocalVars[5]; }
            set { LocalVars[5] = value; }
        }

        public int ValueCnt
        {
            get { return _ValueCnt; }
            set { _ValueCnt = value; }
        }

        public int DefaultValue { get; set; }

        /// <summary>
        /// With nothing stored, the getter builds a new YPAddressValue from DefaultValue on each
        /// call without keeping it, so HasValue stays false.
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
            set { _YPValue = value; }
        }

        /// <summary>
        /// The value relates to the current screen. The value is the address and the bitoffset
        /// </summary>
        public virtual double Value
        {
            // Without a stored value, slot 0 is refreshed from the default on every read, so a
            // changed DefaultValue shows through until a real value arrives.
            get
            {
                if (!HasValue)
                    _Values[0] = YPValue.Values[0];

                return _Values[0];
            }
            set
            {
                // Passes the array slot by reference, so a notice is raised only when slot 0
                // really changes.
                Set(ref _Values[0], value);
            }
        }

        /// <summary>
        /// Check if Value has been set to something other than null
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Checks the backing field, not the YPValue property, because the property never
                // returns null.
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

        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                // BackgroundColor depends on this flag, so its notice has to follow the change.
                if(Set(ref _IsTransparent,value))
                    RaisePropertyChanged("BackgroundColor");
            }
        }

        public string BackgroundColor
        {
            get
            {
                // "#00000000" is ARGB with zero alpha, so the stored colour is hidden but kept for
                // when transparency is turned off.
                return IsTransparent ? "#00000000" : _BackgroundColor;
            }
            set
            {
                Set(ref _BackgroundColor, value);
            }
        }

        public string ComponentColor
        {
            get { return _ComponentColor; }
            set { Set(ref _ComponentColor, value); }
        }

        public virtual string Text
        {
            get { return _Text; }
            set { Set(ref _Text, value); }
        }

        public string Caption
        {
            get
            {
                return Text;
            }
            // Sets Text only while it is blank, so a caption never overrides text that was already
            // set; the order of properties in the stored data decides which one wins.
            set
            {
                if (string.IsNullOrWhiteSpace(Text))
                {
                    Text = value;
                }
            }
        }

        public IYPBaseViewModel ParentComponent { get; set; }

        public int Orientation { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string GroupName { get; set; }

        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set { Set(ref _IsEnabled, value); }
        }

        public int Height
        {
            get { return _Height; }
            set
            {
                Set(ref _Height, value);
            }
        }

        public int Width
        {
            get { return _Width; }
            set
            {
                Set(ref _Width, value);
            }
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
            set { Set(ref _Index, value); }
        }

        public bool IsAddressEnabled
        {
            get
            {
                return _IsAddressEnabled;
            }
            set
            {
                Set(ref _IsAddressEnabled, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                // Without a group name, only the component's own flag counts.
                if (string.IsNullOrWhiteSpace(GroupName))
                {
                    return _IsVisible;
                }
                // Looks up the "visible" property of the component named by GroupName through the
                // parent chain; an unknown group gives null and leaves the own flag in charge.
                var groupProp = GetPropertyValue(GroupName, "visible");
                if (groupProp == null)
                {
                    return _IsVisible;
                }
                // A hidden group hides its members, and a visible group still leaves the member's
                // own flag in charge.
                if (!(bool) groupProp)
                {
                    return false;
                }

                return _IsVisible;
            }
            set
            {
                // Only the YPLevel type tells its parent, and only when the flag changed, so the
                // parent can pass the change on to dependents such as indicators.
                if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
                {
                    ParentComponent.ParentPropertyChanged(Name, "IsVisible");
                }
            }
        }

        public virtual int Min
        {
            get
            {
                return _Min;
            }
            set
            {
                // Both height properties depend on Min, so bindings are told to recompute; only
                // the YPLevelSetPointIndicator type shows LevelIndicatorHeight.
                if(Set(ref _Min, value))
                {
                    RaisePropertyChanged("LevelHeight");
                    if (Type == "YPLevelSetPointIndicator")
                    {
                        RaisePropertyChanged("LevelIndicatorHeight");
                    }
                }
            }
        }

        public virtual int Max
        {
            get
            {
                return _Max;
            }
            set
            {
                if (Set(ref _Max, value))
                {
                    RaisePropertyChanged("LevelHeight");
                    if (Type == "YPLevelSetPointIndicator")
                    {
                        RaisePropertyChanged("LevelIndicatorHeight");
                    }
                }
            }
        }

        public string OnGetValue { get; set; }

        public string OnSetValue { get; set; }

        public string OnTimerValue { get; set; }

        public bool TimerDisabled { get; set; }


        private bool DefaultSet { get; set; }


        private int Format { get; set; }

        protected bool IsInverse { get; set; }

        protected virtual int BitNr { get; set; }

        private double MeasuredValue1 { get; set; }

        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }

        private double EngineeringValue2 { get; set; }

        private bool SwapMsbLsb { get; set; }

        private string Masker { get; set; }

        /// <summary>
        /// Components that asked for this value before it was known; SetValue runs their OnGetValue
        /// scripts once the first value arrives.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }
        

        /// <summary>
        /// Min and Max start at 0, and ValueKnown starts false so early readers get queued.
        /// </summary>
        public YPLevelSetPointIndicatorViewModel(bool updateOnSet = true)
        {
            Enabled = false;
            Min = 0;
            Max = 0;
            IsEnabled = true;
            TimerDisabled = false;
            DefaultSet = false;
            DefaultValue = 0;
            MeasuredValue1 = 0;
            MeasuredValue2 = 0;
            EngineeringValue1 = 0;
            EngineeringValue2 = 0;
            SwapMsbLsb = false;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            CallWhenValueKnown = new Queue<IScriptComponent>();
            // Design mode has no device, so a sample half-full level with a yellow colour
            // reference is shown instead.
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference() { Color = "#FFFF00" });
                CurrentImage = new YPImageViewModel();
                Max = 1000;
                Min = 0;

                LevelParentHeight = 500;
                LevelParentWidth = 200;
            }
        }

        /// <summary>
        /// Loops though all the properties of the component and calls the SetProperty method
        /// </summary>
        /// <param name="component">The component that holds properties</param>
        public void SetProperties(YPStationComponent component)
        {
            // Type is set before the properties are applied, because later steps such as the Min
            // and Max setters and the registration below branch on it.
            Type = component.Type;
            Index = component.Index;
            foreach (var p in component.Properties)
            {
                SetProperty(p.Key, p.Value);
            }

            // An indicator listens for level messages sent with its GroupName as the token, so
            // GroupName has to be in the applied properties for the registration to match its
            // level.
            switch (Type)
            {
                case "YPLevelSetPointIndicator":
                    Messenger.Default.Register<LevelComponentPropertyMessage>(this, GroupName, OnLevelComponentPropertyMessage);
                    break;

            }
        }

        /// <summary>
        /// Only height, width, min, max and top are taken from the level; int.Parse throws on text
        /// that is not a number.
        /// </summary>
        private void OnLevelComponentPropertyMessage(LevelComponentPropertyMessage obj)
        {
            switch (obj.Name.ToLower())
            {
                case "height":
                    // Parent dimensions go to the LevelParent properties so the indicator's own
                    // Height and Width stay unchanged.
                    LevelParentHeight = int.Parse(obj.Value);
                    break;
                case "width":
                    LevelParentWidth = int.Parse(obj.Value);
                    break;
                case "min":
                case "max":
                case "top":
                    SetProperty(obj.Name, obj.Value);
                    break;
                default:
                    // Nothing to do.
                    break;
            }
        }

        /// <summary>
        /// Sets the property here if the name matches; otherwise the request climbs the parent
        /// chain, and the top component broadcasts a SetPropertyMessage.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name))
            {
                SetProperty(element, value);
                return;
            }

            if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
            }
            else
            {
                Messenger.Default.Send<SetPropertyMessage>(new SetPropertyMessage(component, element, value));
            }
        }

        /// <summary>
        /// Returns false when no component in the chain has the name, since the root has no parent
        /// to forward to.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }

            return ParentComponent != null && ParentComponent.SetPropertyValue(componentName, propertyName, value);
        }

        /// <summary>
        /// Property names are matched without regard to case; unknown names return false and leave
        /// the component unchanged.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool result = true;
            switch (name.ToLower())
            {
                // Sets only the default and marks the value as known; an already stored
                // YPAddressValue is left alone, because the Value getter reads the default only
                // while none is stored.
                case "value":
                    ValueKnown = true;
                    DefaultValue = int.Parse(value);
                    break;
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
                // The names color and backgroundcolor are aliases for the same property.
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
                case "font.size":
                    FontSize = double.Parse(value);
                    break;
                case "font.color":
                    FontColor = value;
                    break;
                case "visible":
                    // Boolean settings use the string Parse extension from SelreRex.Extensions.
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
                    // Goes through the setter so the level height notices are raised.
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
                    // The calibration pairs are parsed with the invariant culture, so "0.5" reads
                    // the same on every system; the other numbers use the current culture.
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
                case "interval":
                    Interval = int.Parse(value);
                    break;
                case "font.name":
                    Font = value;
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                // Unknown names end here, which lets callers tell whether this component handled
                // the property.
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Get the value of a property.
        /// </summary>
        /// <param name="component">The component who's property it is</param>
        /// <param name="property">The property</param>
        /// <returns></returns>
        public virtual object GetPropertyValue(string component, string property)
        {
            // Same routing as SetPropertyValue, but the root returns null through the
            // null-conditional call instead of broadcasting.
            if (Name.Equals(component))
            {
                return GetPropertyValue(property);
            }

            return ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Get the value of the property
        /// </summary>
        /// <param name="propertyName">The property to return</param>
        /// <returns></returns>
        public object GetPropertyValue(string propertyName)
        {
            // Names not listed here, such as componentcolor or orientation, give null.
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
                    // Goes through the Value getter, so this is the scaled value, or the default
                    // while nothing is stored.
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
                    // Returns the visible colour, which is the transparent code while
                    // IsTransparent is set.
                    return BackgroundColor;
                case "type":
                    return Type;
                case "text":
                    return Text;
                // font.height is read as an alias of font.size.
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
                case "font.name":
                    return Font;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets called when the parent changes a property that this component has subscribed to.
        /// </summary>
        /// <param name="componentName">Name of the component that changed</param>
        /// <param name="propertyName">Property that changed</param>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {

        }

        /// <summary>
        /// Gets a value of a property from another component
        /// </summary>
        /// <param name="componentName">Name of the Component</param>
        /// <param name="propertyName">name of the Property</param>
        /// <returns></returns>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            // Never answers by itself and always asks the parent, giving null at the root.
            return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
        }

        public int GetValueCnt()
        {
            // Only the YPScript type reports several values; every other type counts as one.
            return Type.Equals("YPScript") ? ValueCnt : 1;
        }

        public double GetValue(int nr)
        {
            // The number is 1-based: with ValueCnt 3, nr 2 reads Values[1], while 0, negative
            // numbers or 4 fall back to Value.
            if (nr > 0 && GetValueCnt() >= nr)
            {
                return Values[nr - 1];
            }
            return Value;
        }

        /// <summary>
        /// Calls the display the form
        /// </summary>
        /// <param name="formName">Name of the form to display</param>
        public void ShowForm(string formName)
        {
            Messenger.Default.Send<ShowFormMessage>(new ShowFormMessage(formName));
        }

        /// <summary>
        /// Closes the current form. parameter can be added to close a specific form instead.
        /// </summary>
        /// <param name="formName">optional name of the form to close</param>
        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send<CloseFormMessage>(new CloseFormMessage(formName, false));
        }

        /// <summary>
        /// Call script that is called when the data recieved from device
        /// </summary>
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        /// <summary>
        /// Scripts run only on enabled components and only when there is script text.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled)
            {
                if (!string.IsNullOrWhiteSpace(script))
                {
                    try
                    {
                        luaInterpreter.Execute(script, this);
                    }
                    catch (Exception e)
                    {
                        // Script errors do not propagate; they are sent as a
                        // ServiceScriptExceptionEvent that carries the component name, the parent
                        // name and the script.
                        Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name, script));
                    }
                }
            }
        }

        /// <summary>
        /// Calls the refresh of the device. Can be called by firing a messege ReqestRefreshMessege
        /// </summary>
        public void RequestRefresh()
        {
            Messenger.Default.Send<RequestRefreshMessage>(new RequestRefreshMessage());
        }

        /// <summary>
        /// Sets the value of the component.
        /// </summary>
        /// <param name="newValue">Value to be set</param>
        public void SetValue(int newValue)
        {
            // A value object is created first if none exists, so the setter below has a target.
            if (!HasValue)
            {
                YPValue = new YPAddressValue();
            }
            YPValue.SetValue((long) newValue);
            // The stored object is passed back to itself, so the change check in SetValue finds no
            // difference; update true still forces the script and display refresh.
            SetValue(YPValue, true);
        }

        /// <summary>
        /// Zeroes any stored value, reapplies the stored properties and base address, and arms
        /// DefaultSet so the next received value counts as a change even if it equals the old one.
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
        /// Runs in this order: detect the change, swap the value object, recompute Value, release
        /// queued readers, run the script and refresh the display, choose a reference, then raise
        /// the height notices.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            // Compared before the swap; the first value ever received always counts as changed.
            bool valueChanged = HasValue ? !item.Equals(YPValue) : true;

            // DefaultSet is cleared at once, so the forced change applies to one call only.
            if (DefaultSet)
            {
                DefaultSet = false;
                valueChanged = true;
            }

            // Unhooks the old object first so that it no longer triggers UpdateValue after being
            // replaced.
            if (YPValue != null)
            {
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            }

            YPValue = item;

            if (YPValue != null)
            {
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            }

            // Value has to be recomputed before the queued scripts and OnGetValue run, because
            // they read it.
            UpdateValue();
            // Runs once per unknown period; the queue itself is not emptied here, and Contains in
            // GetComponentValue keeps the same caller from being queued twice.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (var obj in CallWhenValueKnown)
                {
                    obj.RunValueScript();
                }
            }

            if (valueChanged || update)
            {
                // For the YPScript type, all received values are copied into the Values array and
                // their count is recorded, so GetValue(nr) can reach each one.
                switch (Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int i = 0; i < item.Values.Count; i++)
                        {
                            _Values[i] = item.Values[i];
                        }
                        break;
                    default:
                        // Nothing to do.
                        break;
                }
                // OnGetValue runs only on a change or a forced update, so an identical repeat
                // value does not run scripts again.
                RunValueScript();
                UpdateDisplayValue();
            }

            // Casting to int drops the fraction, so 7.9 is matched against references as 7.
            UpdateOnValue((int) Value);

            // Height notices follow only a real change, not a forced update with the same value.
            if (valueChanged)
            {
                RaisePropertyChanged("LevelHeight");

                if (Type == "YPLevelSetPointIndicator")
                {
                    RaisePropertyChanged("LevelIndicatorHeight");
                }
            }
        }

        /// <summary>
        /// Reads the raw number using Format and SwapMsbLsb, then applies the
        /// measured-to-engineering scaling.
        /// </summary>
        private void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));

            if (UpdateOnSetValue)
            {
                UpdateDisplayValue();
            }
        }

        /// <summary>
        /// Fires when the held value object changes on its own; it only recomputes Value and Text,
        /// without scripts or reference changes.
        /// </summary>
        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }
        /// <summary>
        /// Populate the component with data from screen and component.
        /// </summary>
        /// <param name="component">The component that holds the data</param>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            // ComponentData and ScreenData have to be stored before anything else, because
            // SetProperties, SetFirst and image loading read them.
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
            // Picks the initial reference only after Type is known from the properties.
            SetFirst();
        }

        /// <summary>
        /// Forwards up the chain until a component with the name is found; if none matches, nothing
        /// happens.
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
        /// Reads another component's value for a script; the caller is queued when the value is not
        /// yet known, so its own script runs again once the value arrives.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                // Self-reads are never queued, which prevents a component from waiting on itself.
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }
                // The component itself gets the scaled Value; other callers get the raw device
                // form, which also runs this component's OnSetValue script through GetValue().
                return caller.Equals(this) ? Value : GetValue().GetValue(Format, SwapMsbLsb);
            }
            if (ParentComponent != null)
            {
                return ParentComponent.GetComponentValue(targetName, caller);
            }
            // 0 means that no component in the chain has the name.
            return 0;
        }

        /// <summary>
        /// Changes the reference if the component as mulitple References.
        /// </summary>
        /// <param name="newValue">the value that decides which reference to set</param>
        private void UpdateOnValue(int newValue)
        {
            // YPAnimate is driven by bit 0 of the value; other types pick a reference matching the
            // value.
            switch (Type)
            {
                case "YPAnimate":
                    // Acts only when bit 0 flips, so 6 then 8 does nothing while 6 then 7 starts
                    // the animation.
                    if (Enabled != ((newValue & 1) != 0))
                    {
                        Enabled = (newValue & 1) != 0;
                        if (Enabled)
                        {
                            if (AnimateTimer == null)
                            {
                                // The timer is created once and reused; System.Timers.Timer raises
                                // Elapsed on a thread-pool thread, and without a positive Interval
                                // it keeps its default period.
                                AnimateTimer = new System.Timers.Timer();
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
                            // On stop, the display returns to the default or first reference.
                            SetFirst();
                        }
                    }
                    break;
                default:

                        // With one reference or none there is nothing to choose from.
                        if (CanChangeReference)
                        {
                            SetNew(newValue);
                        }
                    break;
            }
        }

        /// <summary>
        /// Each tick moves the animation one reference on.
        /// </summary>
        private void AnimateTimer_Tick(object sender, object e)
        {
            SetNext();
        }

        /// <summary>
        /// Prefers the reference marked as default and otherwise takes the first; an empty list
        /// leaves the current reference as it is.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                YPReference temp = ComponentData.References.FirstOrDefault(x => x.IsDefault);
                if (temp == null)
                {
                    temp = ComponentData.References.FirstOrDefault();
                }
                if (temp != null)
                {
                    SetCurrent(temp);
                }
            }
        }

        /// <summary>
        /// Chages the reference to the one that matches the value.
        /// </summary>
        /// <param name="value">Value that decided what reference to set</param>
        public void SetNew(int value)
        {
            // Keeps a non-default current reference while it still matches, so the first match in
            // list order does not replace it.
            if(CurrentReference == null
                || CurrentReference.IsDefault
                || !CurrentReference.IsSet((byte)value))
            {
                bool found = false;

                // Default references are skipped here, because SetFirst handles them as the
                // fallback.
                foreach (var item in ComponentData.References.Where(anitem => !anitem.IsDefault))
                {
                    if (item.IsSet(value))
                    {
                        found = true;
                        SetCurrent(item);
                        break;
                    }
                }

                // No match for the value shows the default or first reference.
                if (!found)
                {
                    SetFirst();
                }
            }
        }

        /// <summary>
        /// Chages to the next reference in list
        /// </summary>
        public void SetNext()
        {
            // A current reference not in the list gives -1, which steps to index 0.
            var index = ComponentData.References.IndexOf(CurrentReference);
            ++index;
            // After the last reference the cycle wraps to index 1: with three references, index 2
            // goes on to 1.
            if (index >= ComponentData.References.Count)
            {
                index = 1;
            }
            SetCurrent(ComponentData.References[index]);
            
        }

        /// <summary>
        /// Set the current image to an image in the references.
        /// </summary>
        /// <param name="reference">The reference to set.</param>
        public async void SetCurrentImage(YPImageReference reference)
        {
            // async void, so SetCurrent returns before the image is assigned; the image view model
            // comes from the service locator, keyed by the image ID as text.
            YPImageViewModel image = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
           
            // Loading from the screen's image list happens only for images not loaded yet; an ID
            // missing from the list leaves the image unloaded.
            if(!image.Loaded)
            {
                YPImageValue imageValue =  ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
                if(imageValue != null)
                {
                    await image.SetImage(imageValue);
                }
            }

            CurrentImage = image;
        }

        public void UpdateDisplayValue()
        {
            // Types that show their own text are skipped, so device values never overwrite their
            // captions or labels.
            switch (Type)
            {
                // We don't want to display a value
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

        public YPAddressValue GetValue()
        {
            // OnSetValue runs first so a script can adjust Value before it is converted.
            RunScript(OnSetValue);
            var value = GetUncalculatedValue(Value);
            var result = YPValue;
            // Truncates to int before storing, so 12.7 is stored as 12; with no stored value, the
            // write goes into a new default object.
            result.SetValue((long)(int) value);
            return result;
        }

        /// <summary>
        /// Same routing as GetPropertyValue(component, property), with null when no component in
        /// the chain has the name.
        /// </summary>
        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
            {
                return GetPropertyValue(propertyName);
            }

            return ParentComponent != null ? ParentComponent.GetComponentPropertyValue(componentName, propertyName) : null;
        }

        /// <summary>
        /// Reads the mask: '#' and '*' count digits before or after the separator, and any other
        /// character becomes the separator; "###.##" gives 3, 2 and '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool seperatorFound = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker)) return;
            for (int i = 0; i < Masker.Length; i++)
            {
                char c = Masker[i];
                switch (c)
                {
                    case '#':
                    case '*':
                        if (seperatorFound)
                            secCount++;
                        else preCount++;
                        break;
                    // Every digit mark after the first non-digit character counts as a decimal
                    // place, and the last such character is the one used as separator.
                    default:
                        seperator = c;
                        seperatorFound = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Without a mask, the value is shown in the default number format.
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker)) return String.Format("{0}", value);
            int preCount;
            int secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            // The raw value carries implied decimals: with mask "###.##", 12345 becomes pre 123
            // and sec 45 and is shown as "123.45", and -12345 becomes "-123.45".
            if (secCount > 0)
            {
                double dec = Math.Pow(10, secCount);
                double value2 = value / dec;
                bool neg = value2 < 0;
                if (value2 < 0) value2 *= -1;
                double pre = Math.Floor(value2);
                double sec = Math.Floor(Math.Abs(value) - (pre)*dec);
                return (neg ? "-" : "") + String.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", pre, seperator, sec);
            }
            else
            {
                // Without decimals the mask only pads with zeros: "###" shows 7 as "007".
                return String.Format("{0" + GetZeros(preCount) + "}", value);
            }
           
        }

        /// <summary>
        /// Builds a zero-padding format suffix, so 3 gives ":000"; 0 gives no suffix and no
        /// padding.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0) return "";
            string result = ":";
            for (int i = 0; i < count; i++)
            {
                result += "0";
            }
            return result;
        }

        /// <summary>
        /// Keeps only digits and minus signs, so "1 2a3" becomes "123".
        /// </summary>
        public string StripString(string value)
        {
            return new string(value.Where(c => char.IsDigit(c) || c.Equals('-')).ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue for typed text: with mask "###.##", "123.45" gives 12345 and
        /// "1.5" gives 150.
        /// </summary>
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
            string[] values = value.Split(seperator);
            // The parts are rejoined with the current culture's decimal separator so
            // Double.TryParse reads them on any system; text without the separator is parsed as a
            // whole.
            bool result = Double.TryParse(values.Length > 1 ? string.Format("{0}{1}{2}", StripString(values[0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(values[1])) : StripString(value), out newValue);
            if (result && secCount > 0)
            {

                double dec = Math.Pow(10, secCount);
                newValue = newValue*dec;
            }
            return result;
        }

        /// <summary>
        /// Maps the measured pair onto the engineering pair: with measured 0..1000 and engineering
        /// 0..100, 500 becomes 50.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double result = value;
            // Equal measured values mean no calibration, and the value passes through unchanged.
            if ((MeasuredValue2 - MeasuredValue1) != 0)
            {
                result = EngineeringValue1 + (result - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
            }
            return result;
        }

        /// <summary>
        /// Inverse of GetCalculatedValue: with the same pairs, 50 becomes 500.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {

            double result = Input;
            if (EngineeringValue2 - EngineeringValue1 != 0)
            {
                // Clamping to Min and Max happens only when scaling applies; without it the input
                // passes through unclamped.
                if (result > Max)
                    result = Max;
                if (result < Min)
                    result = Min;
                result = MeasuredValue1 + (result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
            }
            return result;
        }

        public bool SetComponentAddress(string component, string newAddress)
        {
            // A new or different address for this component makes the value unknown again, so
            // readers get queued until fresh data arrives.
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
            {
                ValueKnown = false;
            }
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    // Returns true when the address is first created, using the word base type;
                    // otherwise it returns whether the text differed.
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;
                }
                bool changed = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);

                return changed;
            }

            return ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);
        }

        /// <summary>
        /// Called when the class is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            // Stops animation ticks and the level message subscription so the Messenger no longer
            // calls this instance.
            AnimateTimer?.Dispose();
            Messenger.Default.Unregister<LevelComponentPropertyMessage>(this);
        }
    }
}
