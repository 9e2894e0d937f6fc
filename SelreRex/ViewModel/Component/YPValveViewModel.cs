/*
 * A screen component's view model that turns a raw address value into a scaled engineering value,
 * display text and a chosen visual reference (image, color or text). SetComponent stores the
 * screen and component data, applies the stored properties through SetProperty and selects a
 * starting reference. Each later SetValue swaps in a new address value and listens for its
 * changes, recomputes Value, runs the value script and updates the text and reference. Reads and
 * writes by component name are answered when the name matches this component and are otherwise
 * passed up through ParentComponent. Scripts that read this component before its first value
 * arrives are queued and rerun once it does.
 */
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Globalization;
using SelreRex.Messaging;
using SelreRex.YPScript;
using System.Linq.Expressions;
using SelreRex.ViewModel;
using SelreRex;
using SelreRex.Extensions;
using CommonServiceLocator;

namespace TorvoLia.ViewModel.Component
{
    public class YPValveViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        /// <summary>
        /// With a single reference there is nothing to switch to, so UpdateOnValue leaves the
        /// current one in place.
        /// </summary>
        public bool CanChangeReference
        {
            get { return ComponentData.References.Count > 1; }
        }

        protected YPReference _CurrentReference;
        /// <summary>
        /// The setter only stores the reference and raises a change notification; loading the
        /// image, color or text for it is done by SetCurrent.
        /// </summary>
        public virtual YPReference CurrentReference
        {
            get { return _CurrentReference; }
            set
            {
                Set(ref _CurrentReference, value);                
            }
        }
        
        /// <summary>
        /// The side effects run only when Set reports a real change, so setting the same reference
        /// again does not reload its image. A null reference clears Text only for YPTextLabel and
        /// YPComboBox. CurrentColor is computed, so it is notified by hand rather than through a
        /// setter.
        /// </summary>
        private void SetCurrent(YPReference current)
        {
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                if (current == null)
                {
                    if (Type == "YPTextLabel" || Type == "YPComboBox")
                        Text = "";
                }
                else
                {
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
                        Text = (current as YPTextReference).Text;
                    }
                }
            }
        }

        public string CurrentColor
        {
            // Null unless the current reference is a color reference.
            get { return CurrentReference != null && CurrentReference is YPColorReference ? (CurrentReference as YPColorReference).Color : null; }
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
        /// Holds the last bit-0 state seen by UpdateOnValue for YPAnimate, so the timer is started
        /// or stopped only when that bit changes.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Created on the first enable and reused afterwards.
        /// </summary>
        Timer AnimateTimer;

        public int Interval { get; set; }

        private int _Height;
        public int Height
        {
            get { return _Height; }
            set { Set(ref _Height, value); }
        }

        private int _Width;
        public int Width
        {
            get { return _Width; }
            set { Set(ref _Width, value); }
        }

        private int _Top;
        public int Top
        {
            get { return _Top; }
            set { Set(ref _Top, value); }
        }

        private int _Left;
        public int Left
        {
            get { return _Left; }
            set { Set(ref _Left, value); }
        }

        private int _Index;
        public int Index
        {
            get { return _Index; }
            set { Set(ref _Index, value); }
        }

        private bool _IsTransparent;
        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                // BackgroundColor's getter depends on this flag, so its binding has to be
                // refreshed as well.
                if (Set(ref _IsTransparent, value))
                    RaisePropertyChanged("BackgroundColor");
            }
        }

        private bool _IsEnabled;

        private string _BackgroundColor;
        public string BackgroundColor
        {
            // The stored color is kept while transparent, so switching transparency off brings it
            // back.
            get { return IsTransparent ? "#00000000" : _BackgroundColor; }
            set { Set(ref _BackgroundColor, value); }
        }

        private string _ComponentColor;
        public string ComponentColor
        {
            get { return _ComponentColor; }
            set { Set(ref _ComponentColor, value); }
        }

        private string _Text;
        public virtual string Text
        {
            get { return _Text; }
            set {  Set(ref _Text, value); }
        }

        /// <summary>
        /// Writes through only while Text is empty or whitespace. If text "Pump" is already set, a
        /// caption of "P1" is ignored. If the caption comes first, a later "text" property still
        /// overwrites it.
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

        public IYPBaseViewModel ParentComponent { get; set; }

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

        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set { Set(ref _IsEnabled, value); }
        }

        private bool _IsAddressEnabled = true;
        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set { Set(ref _IsAddressEnabled, value); }
        }

        /// <summary>
        /// When GroupName is set, the group's "visible" value is looked up by name. A hidden group
        /// forces false, and a group that cannot be found (null) leaves the component's own flag in
        /// effect.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GroupName))
                    return _IsVisible;

                var groupVisible = GetPropertyValue(GroupName, "visible");
                if (groupVisible == null)
                    return _IsVisible;

                return (bool)groupVisible ? _IsVisible : false;
            }
            set
            {
                // Only YPLevel components tell their parent, and only when the value actually
                // changed.
                if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
                    ParentComponent.ParentPropertyChanged(Name, "IsVisible");
            }
        }

        public Guid ComponentID
        {
            // Guid.Empty until SetComponent has supplied ComponentData.
            get { return ComponentData != null ? ComponentData.ID : Guid.Empty; }
        }

        protected virtual int BitNr
        {
            get;set;
        }

        private string _Font;
        public string Font
        {
            get { return _Font; }
            set { Set(ref _Font, value); }
        }

        private bool _FontWeight;
        public bool FontWeight
        {
            get { return _FontWeight; }
            set { Set(ref _FontWeight, value); }
        }

        private double _FontSize;
        public double FontSize
        {
            get { return _FontSize; }
            set { Set(ref _FontSize, value); }
        }

        private int _TextAlignment;
        public int TextAlignment
        {
            get { return _TextAlignment; }
            set { Set(ref _TextAlignment, value); }
        }

        private string _FontColor;
        public string FontColor
        {
            get { return _FontColor; }
            set { Set(ref _FontColor, value); }
        }

        public Guid ChildAddress { get; set; }

        /// <summary>
        /// One interpreter per component. RunScript passes this instance in as the script's
        /// context.
        /// </summary>
        private SelreRex.YPScript.LuaInterpreter luaInterpreter = new SelreRex.YPScript.LuaInterpreter();

        /// <summary>
        /// Six script-side slots. LocalVar below reads and writes the last one, index 5.
        /// </summary>
        public double[] LocalVars
        {
            get { return _LocalVar; }
        }
        /// <summary>
        /// Up to ten values. Slot 0 backs Value, and YPScript components copy every raw value here
        /// in SetValue.
        /// </summary>
        private double[] _Values = new double[10];
        public double[] Values
        {
            get { return _Values; }
        }

        private double[] _LocalVar = new double[6];
        public double LocalVar
        {
            get { return LocalVars[5]; }
            set { LocalVars[5] = value; }
        }

        /// <summary>
        /// Only used for YPScript components; GetValueCnt reports 1 for every other type.
        /// </summary>
        private int _ValueCnt = 1;
        public int ValueCnt
        {
            get { return _ValueCnt; }
            set { _ValueCnt = value; }
        }

        public int DefaultValue
        {
            get;
            set;
        }

        private YPAddressValue _YPValue;
        protected YPAddressValue YPValue
        {
            // With no assigned value a fresh YPAddressValue built from DefaultValue is returned
            // but not stored, so HasValue stays false and changes made to that object are lost.
            get { return _YPValue == null ? new YPAddressValue(DefaultValue) : _YPValue; }
            set { _YPValue = value; }
        }

        public virtual double Value
        {
            // Until a real address value exists, each read refreshes slot 0 from the default
            // value's first entry.
            get { if (!HasValue) _Values[0] = YPValue.Values[0]; return _Values[0]; }
            set { Set(ref _Values[0], value); }
        }

        public bool HasValue
        {
            get { return _YPValue != null; }
        }

        public bool HasAddress
        {
            get { return Address != null; }
        }
        public YPAddress Address
        {
            get;
            set;
        }

        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;

        public string OnGetValue
        {
            get;
            set;
        }

        public string OnSetValue
        {
            get;
            set;
        }

        public string OnTimerValue
        {
            get;
            set;
        }

        public bool TimerDisabled
        {
            get;
            set;
        }
        /// <summary>
        /// Set by SetDefault so that the next SetValue counts as a change even if the new value
        /// equals the old one.
        /// </summary>
        private bool DefaultSet { get; set; }

        private int Format { get; set; }

        protected bool IsInverse { get; set; }

        /// <summary>
        /// MeasuredValue1/2 and EngineeringValue1/2 define the two points of the linear scaling
        /// used by GetCalculatedValue and GetUncalculatedValue.
        /// </summary>
        private double MeasuredValue1 { get; set; }

        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }

        private double EngineeringValue2 { get; set; }

        /// <summary>
        /// Taken from the constructor. When true, every recomputation in UpdateValue also refreshes
        /// the display text, including ones raised by the address value's change event.
        /// </summary>
        private bool UpdateOnSetValue;

        private bool SwapMsbLsb { get; set; }

        /// <summary>
        /// Display mask read by GetCounts: '#' or '*' mark digits, and any other character is the
        /// decimal separator.
        /// </summary>
        private string Masker { get; set; }

        /// <summary>
        /// In the designer there is no live data, so a sample value, a sample color reference and
        /// an empty image are supplied for previewing.
        /// </summary>
        public YPValveViewModel(bool updateOnSet = true)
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
            SwapMsbLsb = false;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            CallWhenValueKnown = new Queue<IScriptComponent>();
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference() { Color = "#FFFF00" });
                CurrentImage = new YPImageViewModel();
            }
        }

        private int _Min;

        public virtual int Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        private int _Max;

        public virtual int Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        /// <summary>
        /// Type and Index are applied before the property list because the "value" property calls
        /// UpdateOnValue, which branches on Type. Unknown property names are skipped, since
        /// SetProperty just returns false for them.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (var x in component.Properties)
                SetProperty(x.Key, x.Value);
        }

        /// <summary>
        /// The name is matched here, then up the parent chain. The root component, which has no
        /// parent, broadcasts a SetPropertyMessage so that a receiver outside this chain can handle
        /// the name.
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
            {
                Messenger.Default.Send<SetPropertyMessage>(new SetPropertyMessage(component, element, value));
            }
        }

        /// <summary>
        /// Returns true whenever the name matched, even if SetProperty did not recognise the
        /// property. Returns false only when no component up the chain matched.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            else if (ParentComponent != null)
            {
                return ParentComponent.SetPropertyValue(componentName, propertyName, value);
            }
            return false;
        }
        /// <summary>
        /// Keys are matched case-insensitively. int.Parse and the "font.size" double.Parse use the
        /// current culture, while the four scaling points use the invariant culture. Malformed
        /// numbers throw. "color" and "backgroundcolor" both set BackgroundColor. "value" does not
        /// store Value; it only drives reference or animation selection through UpdateOnValue.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool Result = true;
            switch(name.ToLower())
            {
                case "height": Height = int.Parse(value); break;
                case "width": Width = int.Parse(value); break;
                case "top": Top = int.Parse(value); break;
                case "left": Left = int.Parse(value); break;
                case "index": Index = int.Parse(value); break;
                case "name": Name = value; break;
                case "caption": this.Caption = value; break;
                case "color": BackgroundColor = value; break;
                case "componentcolor": ComponentColor = value; break;
                case "backgroundcolor": this.BackgroundColor = value; break;
                case "type": Type = value; break;
                case "text": Text = value; break;
                case "font.name": Font = value; break;
                case "font.size": FontSize = double.Parse(value); break;
                case "font.bold": this.FontWeight = value.Parse(); break;
                case "font.color": this.FontColor = value; break;
                case "visible": this.IsVisible = value.Parse(); break;
                case "transparent": this.IsTransparent = value.Parse(); break;
                case "alignment":
                case "textalignment": this.TextAlignment = int.Parse(value); break;
                case "groupname": GroupName = value; break;
                case "orientation": Orientation = int.Parse(value); break;
                case "addressenabled": IsAddressEnabled = value.Parse(); break;
                case "min": this.Min = int.Parse(value);break;
                case "max": this.Max = int.Parse(value); break;
                case "inverse": this.IsInverse = value.Parse(); break;
                case "swapmsblsb": this.SwapMsbLsb = value.Parse(); break;
                case "bitnr": this.BitNr = int.Parse(value); break;
                case "measuredvalue1": this.MeasuredValue1 = double.Parse(value, CultureInfo.InvariantCulture);break;
                case "measuredvalue2": this.MeasuredValue2 = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "engineeringvalue1": this.EngineeringValue1 = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "engineeringvalue2": this.EngineeringValue2 = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "mask": this.Masker = value; break;
                case "format": this.Format = int.Parse(value); break;
                case "ongetvalue": this.OnGetValue = value; break;
                case "onsetvalue": this.OnSetValue = value; break;
                case "ontimervalue": this.OnTimerValue = value; break;
                case "timerdisabled": this.TimerDisabled = value.Parse(); break;
                case "value": UpdateOnValue(int.Parse(value)); break;
                case "interval": this.Interval = int.Parse(value); break;
                default: Result = false; break;
            }
            return Result;
        }

        /// <summary>
        /// Returns null when the name does not match and there is no parent.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);
            else
                return ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Results are boxed, and unknown keys give null. "font.height" is read as an alias of
        /// "font.size" but cannot be set. "componentcolor", "backgroundcolor" and "orientation" can
        /// be set but return null here.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            switch (propertyName.ToLower())
            {
                case "ongetvalue": return OnGetValue;
                case "onsetvalue": return OnSetValue;
                case "ontimervalue": return OnTimerValue;
                case "timerdisabled": return TimerDisabled;
                case "min": return Min;
                case "max": return Max;
                case "bitnr": return BitNr;
                case "inverse": return IsInverse;
                case "swapmsblsb": return SwapMsbLsb;
                case "value": return Value;
                case "measuredvalue1": return MeasuredValue1;
                case "measuredvalue2": return MeasuredValue2;
                case "engineeringvalue1": return EngineeringValue1;
                case "engineeringvalue2": return EngineeringValue2;
                case "mask": return Masker;
                case "format": return Format;
                case "height": return this.Height;
                case "width": return this.Width;
                case "top": return this.Top;
                case "left": return this.Left;
                case "index": return this.Index;
                case "name": return this.Name;
                case "caption": return this.Caption;
                case "color": return this.BackgroundColor;
                case "type": return this.Type;
                case "text": return this.Text;
                case "font.name": return this.Font;
                case "font.height":
                case "font.size": return this.FontSize;
                case "font.bold": return this.FontWeight;
                case "font.color": return this.FontColor;
                case "visible": return this.IsVisible;
                case "transparent": return this.IsTransparent;
                case "alignment":
                case "textalignment": return this.TextAlignment;
                case "groupname": return this.GroupName;
                case "addressenabled": return this.IsAddressEnabled;
                case "interval": return this.Interval;
                default: return null;
            }
        }
        private bool _IsVisible = true;

        /// <summary>
        /// Empty hook; components that receive child notifications, such as IsVisible from a
        /// YPLevel child, override it.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
        }


        /// <summary>
        /// Only passes the request upward; the root returns null.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null)
                return ParentComponent.GetOtherValue(componentName, propertyName);

            return null;
        }

        public int GetValueCnt()
        {
            if (!Type.Equals("YPScript"))
                return 1;

            return ValueCnt;
        }

        /// <summary>
        /// nr is 1-based. For a YPScript with ValueCnt 3, GetValue(2) returns Values[1], while
        /// GetValue(0) or GetValue(4) fall back to Value.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr > 0 && GetValueCnt() >= nr)
                return Values[nr - 1];

            return this.Value;
        }

        /// <summary>
        /// The form is opened by whoever receives the message, not here.
        /// </summary>
        public void ShowForm(string formName)
        {
            Messenger.Default.Send<ShowFormMessage>(new ShowFormMessage(formName));
        }

        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send<CloseFormMessage>(new CloseFormMessage(formName, false));
        }

        /// <summary>
        /// Also called on components queued in CallWhenValueKnown once this component's first value
        /// arrives.
        /// </summary>
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        /// <summary>
        /// Skipped when the component is disabled or the script is blank. An exception thrown by
        /// the script is published as a ServiceScriptExceptionEvent carrying the component and
        /// parent names. It does not propagate, so a caller such as SetValue goes on with its
        /// remaining steps.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception Exp)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(Exp, Name, ParentComponent?.Name, script));
                }
            }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send<RequestRefreshMessage>(new RequestRefreshMessage());
        }

        /// <summary>
        /// Creates an address value if none exists, writes the raw integer into it and then passes
        /// update = true. That forces the scripts and display to run even though the object
        /// compares equal to the stored one.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (!HasValue)
                YPValue = new YPAddressValue();

            YPValue.SetValue(newValue);

            SetValue(YPValue, true);
        }

        /// <summary>
        /// Zeroes an existing value first, then reapplies the stored properties and resets the
        /// address to the base one. The value is marked unknown and DefaultSet ensures the next
        /// SetValue is treated as a change.
        /// </summary>
        public virtual void SetDefault()
        {
            if (HasValue)
                SetValue(0);

            SetProperties(ComponentData);
            Address = ComponentData.BaseAddress;
            ValueKnown = false;
            DefaultSet = true;
        }

        public void SetValue(YPAddressValue item, bool update = false)
        {
            // A first value always counts as a change. After that, the new value counts as a
            // change only when it does not equal the stored one.
            var forceUpdate = HasValue ? !item.Equals(YPValue) : true;

            if (DefaultSet)
            {
                DefaultSet = false;
                forceUpdate = true;
            }

            // The handler is moved from the old object to the new one, so changes on the old value
            // no longer recompute this component.
            if (YPValue != null)
                YPValue.OnValueChanged -= YPValue_OnValueChanged;

            YPValue = item;

            if (YPValue != null)
                YPValue.OnValueChanged += YPValue_OnValueChanged;

            // Value is recomputed before the queued scripts run, so they read the new value.
            UpdateValue();
            
            // The queue is iterated, not emptied, so the same callers run again each time
            // ValueKnown is reset and a value arrives.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (var x in CallWhenValueKnown)
                {
                    x.RunValueScript();
                }
            }

            if (forceUpdate || update)
            {
                // For YPScript the raw values overwrite the whole array, including slot 0 that
                // UpdateValue just filled with the scaled value.
                switch(Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int x = 0; x < item.Values.Count; x++)
                            _Values[x] = item.Values[x];
                        break;
                }
                RunValueScript();
                UpdateDisplayValue();
            }

            // Runs on every call, changed or not, with Value truncated to an int.
            UpdateOnValue((int)Value);
        }


        private void UpdateValue()
        {
            // The raw number comes from the address value using Format and SwapMsbLsb, then goes
            // through the measured-to-engineering scaling.
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
                UpdateDisplayValue();
        }

        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        /// <summary>
        /// ComponentData must be assigned before SetProperties and SetFirst, since both read from
        /// it. SetFirst gives the component a starting reference before any value arrives.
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
        /// Other script components that read this component's value before it was known; each one
        /// is added at most once.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

        /// <summary>
        /// False until the first SetValue; SetDefault and an address change set it back to false.
        /// </summary>
        private bool ValueKnown;

        /// <summary>
        /// Does nothing when no component in the chain has the name.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
                return;
            }
            else if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
                return;
            }
        }

        /// <summary>
        /// A component reading itself gets the scaled Value. Any other caller gets GetValue(),
        /// which runs OnSetValue, converts Value back to the raw range, writes it into the address
        /// value and reads it through Format. Callers that read before the value is known are
        /// queued so they rerun later. Returns 0 if no component in the chain matches.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if(!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }
                return caller.Equals(this) ? Value : GetValue().GetValue(Format, SwapMsbLsb);
            }
            else if (ParentComponent != null)
            {
                return ParentComponent.GetComponentValue(targetName, caller);
            }
            return 0;
        }

        /// <summary>
        /// For YPAnimate only bit 0 matters: 3 enables, 2 disables. The timer is started or stopped
        /// only when that bit flips. Interval is applied only when the timer is first created, and
        /// with Interval 0 the timer's default interval stays. Disabling returns to the first
        /// reference. Other types pick a matching reference when there is more than one.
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
                                AnimateTimer.Elapsed += AnimateTimer_Tick;
                            }
                            AnimateTimer.Start();
                        }
                        else
                        {
                            if (AnimateTimer != null)
                                AnimateTimer.Stop();
                            SetFirst();
                        }
                    }
                    break;
                default:
                    if (CanChangeReference)
                    {
                        SetNew(newValue);
                    }
                    break;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so SetNext and its property
        /// notifications run there.
        /// </summary>
        private void AnimateTimer_Tick(object sender, object e)
        {
            SetNext();
        }

        /// <summary>
        /// Prefers a reference marked IsDefault and otherwise takes the first one. Does nothing
        /// when there are no references.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var reference = ComponentData.References.FirstOrDefault(l => l.IsDefault);
                if (reference == null)
                    reference = ComponentData.References.FirstOrDefault();

                if (reference != null)
                    SetCurrent(reference);

            }
        }

        /// <summary>
        /// Keeps the current reference while it is non-default and still matches. The (byte) cast
        /// keeps only the low 8 bits, so 300 is checked as 44 here, while the search below passes
        /// the full int. The first non-default reference that matches wins, and if none matches the
        /// component falls back to SetFirst.
        /// </summary>
        public void SetNew(int value)
        {
            if (CurrentReference == null || CurrentReference.IsDefault || !CurrentReference.IsSet((byte)value))
            {
                bool IsFound = false;
                foreach (var item in ComponentData.References.Where(anitem => !anitem.IsDefault))
                {
                    if (item.IsSet(value))
                    {
                        IsFound = true;
                        SetCurrent(item);
                        break;
                    }
                }
                if (!IsFound)
                {
                    SetFirst();
                }
            }
        }

        /// <summary>
        /// Wraps to index 1, not 0, so the first reference is left out of the cycle: with three
        /// references the order goes 0, 1, 2, 1, 2. A current reference that is not in the list
        /// gives IndexOf -1 and moves to index 0.
        /// </summary>
        public void SetNext()
        {
            var index = ComponentData.References.IndexOf(CurrentReference);
            index++;

            if (index >= ComponentData.References.Count)
                index = 1;

            SetCurrent(ComponentData.References[index]);
        }
        /// <summary>
        /// The image view model is resolved from the service locator using the image ID as key. It
        /// is loaded from the screen's image list only if it is not already loaded. CurrentImage is
        /// assigned after the await, and it is assigned even when no matching image was found.
        /// </summary>
        public async void SetCurrentImage(YPImageReference reference)
        {
            YPImageViewModel item = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
            if (!item.Loaded)
            {
                var img = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
                if (img != null)
                {
                    await item.SetImage(img);
                }
            }
            CurrentImage = item;
        }

        /// <summary>
        /// These types keep the text set by their references or properties; every other type shows
        /// the formatted value.
        /// </summary>
        public void UpdateDisplayValue()
        {
            switch (Type)
            {
                case "YPRadioButton":
                case "YPCheckBox":
                case "YPTextLabel":
                case "YPComboBox":
                case "YPButton": break;
                default: Text = GetDisplayValue(Value); break;
            }
        }

        /// <summary>
        /// OnSetValue runs first so the script can adjust Value before it is converted back. The
        /// stored address value is changed in place and that same object is returned. When none is
        /// stored, the fresh default object from the YPValue getter is changed and returned
        /// instead.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);
            double uncalculatedValue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)uncalculatedValue);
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

        /// <summary>
        /// Each '#' or '*' counts as a digit, either before or after the separator. Any other
        /// character becomes the separator and switches counting to the fraction part. "###.##"
        /// gives 3, 2 and '.'. An empty mask gives 0, 0 and '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool isAfter = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (!string.IsNullOrWhiteSpace(Masker))
            {
                for (int x = 0; x < Masker.Length; x++)
                {
                    char z = Masker[x];
                    if (z == '#' || z == '*')
                    {
                        if (isAfter)
                            secCount++;
                        else
                            preCount++;
                    }
                    else
                    {
                        seperator = z;
                        isAfter = true;
                    }
                }
            }

        }

        /// <summary>
        /// The value is treated as an integer scaled by 10^secCount. With mask "###.##" and 12345:
        /// div is 100, floor is 123, real is floor(12345 - 12300) = 45, and the result is "123.45".
        /// -12345 gives "-123.45" and 5 gives "000.05". With no fraction digits, mask "###" turns 7
        /// into "007". Without a mask the value is formatted with the current culture.
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (!string.IsNullOrWhiteSpace(Masker))
            {
                int preCount, secCount;
                char seperator;

                GetCounts(out preCount, out secCount, out seperator);

                if (secCount > 0)
                {
                    double div = Math.Pow(10, secCount);
                    double realValue = value / div;
                    var isNeg = realValue < 0;
                    if (realValue < 0)
                        realValue = realValue * -1;
                    double floor = Math.Floor(realValue);
                    double real = Math.Floor(Math.Abs(value) - (floor * div));
                    return (isNeg ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}",
                        floor, seperator, real);
                }
                else
                    return string.Format("{0" + GetZeros(preCount) + "}", value);
            }
            return string.Format("{0}", value);
        }

        /// <summary>
        /// Builds a custom numeric format suffix for string.Format: 3 gives ":000", and 0 gives an
        /// empty string so no format is applied.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
                return "";

            string result = ":";
            for (int x = 0; x < count; x++)
                result = result + "0";

            return result;
        }

        public string StripString(string value)
        {
            // Keeps only digits and '-', so "12.5 bar" becomes "125".
            return new string(value.Where(c => char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue. The text is split on the mask separator, each part is
        /// stripped, and the parts are rejoined with the current culture's decimal separator. The
        /// result is parsed and multiplied by 10^secCount. With mask "###.##", "123.45" gives
        /// 12345. Parts after the second are ignored, and blank input returns false with 0.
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
            var parts = value.Split(seperator);

            bool result = double.TryParse(
                parts.Length > 1 ? 
                string.Format("{0}{1}{2}", StripString(parts[0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(parts[1])) 
                : StripString(value), out newValue);

            if(result && secCount > 0)
            {
                double div = Math.Pow(10, secCount);
                newValue = newValue * div;
            }

            return result;
        }

        /// <summary>
        /// Linear mapping from the measured range to the engineering range. With M1 = 0, M2 = 4000,
        /// E1 = 0 and E2 = 100, raw 2000 becomes 50. When M1 equals M2, which includes the default
        /// zeros, the value passes through unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double result = value;

            if (MeasuredValue2 - MeasuredValue1 != 0)
            {
                result = EngineeringValue1 + (result - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
            }
            return result;
        }

        /// <summary>
        /// Clamps to Min and Max and maps the engineering range back to the measured range, but
        /// only when the engineering range is non-zero; otherwise there is no clamp. Max is checked
        /// before Min, so if Min exceeds Max the result ends at Min. With the example range, 150
        /// and Max 100 clamps to 100 and becomes 4000.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            double Result = Input;
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (Result > Max)
                    Result = Max;
                if (Result < Min)
                    Result = Min;

                Result =  MeasuredValue1 + (Result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
            }


            return Result;
        }

        public bool SetComponentAddress(string component, string newAddress)
        {
            // A new or different address makes the value unknown again, so readers that arrive
            // before the next SetValue are queued again.
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
                ValueKnown = false;

            if (Name.Equals(component))
            {
                // A newly created address always counts as changed. An existing one is updated in
                // place, and the method reports whether it differed.
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord);
                    return true;
                }
                else
                {
                    var differ = !Address.Equals(newAddress);
                    Address.SetAddress(newAddress);
                    return differ;
                }
            }
            else if (ParentComponent != null)
                return ParentComponent.SetComponentAddress(component, newAddress);

            return false;
        }
        /// <summary>
        /// Only the animation timer is released here.
        /// </summary>
        public virtual void Dispose()
        {
            AnimateTimer?.Dispose();
        }

    }
}
