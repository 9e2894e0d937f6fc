/*
 * A view model for a check-style component that shows and edits one bit of a device value and
 * shares that value with Lua scripts and sibling components. Incoming data arrives through
 * SetValue(YPAddressValue): it is scaled from measured to engineering units, stored in Value, and
 * then the OnGetValue script runs and the display text is refreshed. A user toggle sets IsChecked,
 * which marks EditChanged and notifies the parent. GetValue then writes the bit back, runs
 * OnSetValue, reverses the scaling and disables the component until the next SetValue arrives.
 * Configuration arrives as string name/value pairs through SetProperty, and any lookup by
 * component name that does not match Name is passed up the ParentComponent chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    public class YPRadioButtonViewModel : BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent, IEditComponent
    {
        /// <summary>
        /// Each component has its own interpreter, and every script runs with this instance as its
        /// context.
        /// </summary>
        private readonly LuaInterpreter luaInterpreter = new LuaInterpreter();
        private int _Max;
        private int _Min;
        private bool _EditChanged;
        private string _EditText;
        private bool _IsChecked;
        /// <summary>
        /// Slot 0 backs Value. For components of type "YPScript", SetValue also copies every
        /// incoming value into the following slots, and GetValue(nr) reads them with a 1-based
        /// index.
        /// </summary>
        private readonly double[] _Values = new double[10];
        /// <summary>
        /// Scratch storage for scripts; LocalVar exposes only the last slot, index 5.
        /// </summary>
        private readonly double[] _LocalVar = new double[6];
        private int _ValueCnt = 1;
        private int _Height;
        private int _Width;
        private int _Top;
        private int _Left;
        private int _Index;
        private bool _IsTransparent;
        private bool _IsEnabled;
        private bool _IsVisible = true;
        private bool _IsAddressEnabled = true;

        private string _BackgroundColor;
        private string _ComponentColor;
        private string _Text;

        /// <summary>
        /// Stays null until the first SetValue call; HasValue and the Value getter use that null
        /// state to tell whether a device value exists yet.
        /// </summary>
        private YPAddressValue _YPValue;

        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;

        private string _Font;
        private bool _FontWeight;
        private double _FontSize;

        private int _TextAlignment;

        private string _FontColor;


        /// <summary>
        /// Taken from the constructor argument; when false, UpdateValue leaves the display text
        /// alone, and only SetValue refreshes it when the value changed or an update was forced.
        /// </summary>
        private bool UpdateOnSetValue;
        /// <summary>
        /// False until a first value arrives or a "value" property is set; while it is false, other
        /// components that read this one are queued so their scripts run again once the value is
        /// known.
        /// </summary>
        private bool ValueKnown;

        /// <summary>
        /// Starts enabled with no range limits and an identity scaling, because all measured and
        /// engineering points are zero. In design mode the setter puts a sample value of 500 into
        /// slot 0.
        /// </summary>
        public YPRadioButtonViewModel(bool updateOnSet = true)
        {
            HasMax = false;
            HasMin = false;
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
            }
        }

        private bool HasMax { get; set; }

        /// <summary>
        /// Assigning any value, zero included, turns on the upper bound used by CheckValue and
        /// GetUncalculatedValue; nothing turns it off again.
        /// </summary>
        public virtual int Max
        {
            get { return _Max; }
            set
            {
                Set(ref _Max, value);
                HasMax = true;
            }
        }

        private bool HasMin { get; set; }

        /// <summary>
        /// Like Max, any assignment turns on the lower bound used by CheckValue and
        /// GetUncalculatedValue.
        /// </summary>
        public virtual int Min
        {
            get { return _Min; }
            set
            {
                Set(ref _Min, value);
                HasMin = true;
            }
        }

        /// <summary>
        /// The parent is notified only when the flag really changes and the component is enabled.
        /// Because GetValue disables the component before clearing the flag, that reset sends no
        /// message.
        /// </summary>
        public bool EditChanged
        {
            get { return _EditChanged; }
            set
            {
                if (Set(ref _EditChanged, value) && IsEnabled)
                {
                    Messenger.Default.Send(new NotifyEditChangedMessage(this), ParentComponent?.ID);
                }
            }
        }
        /// <summary>
        /// Writes the field directly so that no NotifyEditChangedMessage goes out, then raises
        /// IsChecked so bindings read the device-derived CheckedValue again. Any exception from the
        /// notification is swallowed.
        /// </summary>
        public void ClearChanged()
        {
            _EditChanged = false;
            try
            {
                RaisePropertyChanged("IsChecked");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// While an edit is pending, the getter returns the typed text; otherwise it mirrors Text.
        /// Input that CheckValue rejects is not stored. Instead, a one-shot 100 ms timer re-raises
        /// EditText so the control reverts to what the getter returns.
        /// </summary>
        public string EditText
        {
            get
            {
                return EditChanged ? _EditText : Text;
            }
            set
            {
                if (CheckValue(value))
                {
                    Set(ref _EditText, value);
                    EditChanged = (String.IsNullOrWhiteSpace(Text) || !Text.Equals(_EditText));
                }
                else
                {
                    //Hack to get the text updated in the control.
                    Timer timer = new Timer
                    {
                        Interval = 100
                    };
                    timer.Elapsed += timer_Tick;
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// The timer is stopped on its first tick, so the property is re-raised exactly once for
        /// each rejected input.
        /// </summary>
        private void timer_Tick(object sender, object e)
        {
            ((Timer)sender).Stop();
            RaisePropertyChanged("EditText");
        }

        /// <summary>
        /// Tests bit BitNr of the integer part of Value. For example, Value 5 (binary 101) with
        /// BitNr 2 uses mask 4 and gives true, and IsInverse flips that result.
        /// </summary>
        public bool CheckedValue
        {
            get
            {
                bool val = ((int)Value & (1 << BitNr)) != 0;
                return IsInverse ? !val : val;
            }

        }
        /// <summary>
        /// Returns the user's pending choice while an edit is open, otherwise the bit from the
        /// device value. Setting it back to match CheckedValue clears EditChanged again.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return EditChanged ? _IsChecked : CheckedValue;
            }
            set
            {
                Set(ref _IsChecked, value);
                EditChanged = CheckedValue != _IsChecked;
            }
        }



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

        public Guid ChildAddress { get; set; }

        /// <summary>
        /// Returns Guid.Empty until SetComponent has supplied ComponentData.
        /// </summary>
        public Guid ComponentID
        {
            get
            {
                return ComponentData != null ? ComponentData.ID : Guid.Empty;
            }
        }

        public double[] LocalVars
        {
            get
            {
                return _LocalVar;
            }
        }

        public double[] Values
        {
            get { return _Values; }
        }

        /// <summary>
        /// Maps to the sixth local slot, index 5, of LocalVars.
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
        /// Only consulted for components of type "YPScript"; GetValueCnt reports 1 for every other
        /// type.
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

        public int DefaultValue { get; set; }

        /// <summary>
        /// Never returns null: with no stored value it builds a new YPAddressValue from
        /// DefaultValue on each read. Writes made to that temporary object are lost unless it is
        /// stored.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                return _YPValue ?? new YPAddressValue(DefaultValue);
            }
            set
            {
                _YPValue = value;
            }
        }

        /// <summary>
        /// Before any value is stored, every read copies the default-based value into slot 0
        /// without raising a change notification. After a value is stored, reads return slot 0 as
        /// UpdateValue last wrote it.
        /// </summary>
        public virtual double Value
        {
            get { return !HasValue ? _Values[0] = YPValue.Values[0] : _Values[0]; }
            set
            {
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

        public bool IsTransparent
        {
            get { return _IsTransparent; }
            // BackgroundColor depends on this flag, so its change notification is raised as well.
            set
            {
                if (Set(ref _IsTransparent, value)) RaisePropertyChanged("BackgroundColor");
            }
        }

        public string BackgroundColor
        {
            // When transparent, the stored colour is replaced by a fully transparent ARGB string;
            // the stored colour is kept for later.
            get { return IsTransparent ? "#00000000" : _BackgroundColor; }
            set
            {
                Set(ref _BackgroundColor, value);
            }
        }

        public string ComponentColor
        {
            get
            {
                return _ComponentColor;
            }
            set
            {
                Set(ref _ComponentColor, value);
            }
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
            }
        }

        /// <summary>
        /// Sets Text only while Text is empty, so an explicit "text" property wins whichever order
        /// the two properties arrive in.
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
        public int Orientation { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string GroupName { get; set; }

        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                Set(ref _IsEnabled, value);
            }
        }
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                Set(ref _Height, value);
            }
        }
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                Set(ref _Width, value);
            }
        }
        public int Top
        {
            get
            {
                return _Top;
            }
            set
            {
                Set(ref _Top, value);
            }
        }
        public int Left
        {
            get
            {
                return _Left;
            }
            set
            {
                Set(ref _Left, value);
            }
        }
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                Set(ref _Index, value);
            }
        }
        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set
            {
                Set(ref _IsAddressEnabled, value);
            }
        }
        /// <summary>
        /// When GroupName is set, the "visible" property of the component with that name is looked
        /// up through this component and its parent chain. A null result, meaning no such
        /// component, leaves this component's own flag in charge; a false group hides the component
        /// whatever its own flag says.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GroupName)) return _IsVisible;
                var groupVisible = GetPropertyValue(GroupName, "visible");
                if (groupVisible == null) return _IsVisible;
                return ((bool)groupVisible) ? _IsVisible : false;
            }
            set
            {
                // Only components whose Type is "YPLevel" report visibility changes to the parent.
                if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
                    ParentComponent.ParentPropertyChanged(Name, "IsVisible");
            }
        }

        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }

        /// <summary>
        /// Set by SetDefault so that the next SetValue is treated as a change even when the
        /// incoming value equals the stored one.
        /// </summary>
        private bool DefaultSet { get; set; }

        // **************************
        //      Display Values
        // **************************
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
        /// Holds components that asked for this value before it was known. SetValue walks the queue
        /// without dequeuing, so the same callers run again each time ValueKnown goes from false to
        /// true.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

        /// <summary>
        /// Only components of type "YPScript" expose several values; every other type reports
        /// exactly one.
        /// </summary>
        public int GetValueCnt()
        {
            return Type.Equals("YPScript") ? ValueCnt : 1;
        }

        /// <summary>
        /// The index is 1-based. With a count of 3, nr 2 returns Values[1], while nr 0 or nr 4
        /// falls back to Value.
        /// </summary>
        public double GetValue(int nr)
        {
            return (nr > 0 && GetValueCnt() >= nr) ? Values[nr - 1] : Value;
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
        /// Scripts are skipped while the component is disabled, which is the case after GetValue
        /// until the next SetValue. A script exception is published as a ServiceEvent that names
        /// the component, its parent and the script text.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send<ServiceEvent>(
                        new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));
                }
            }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }


        /// <summary>
        /// Creates and stores a value object if none exists, writes the raw integer into it and
        /// then forces a full update. The forced update is needed because the stored object is
        /// passed in again, so it would compare equal to itself.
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
        /// Relies on ComponentData from SetComponent. It zeroes an existing value, reapplies the
        /// configured properties and base address, and marks the value unknown so dependents queue
        /// again. It also flags the next SetValue to count as a change.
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
        /// Detaches the change handler from the previous value object before attaching it to the
        /// new one, so later changes come only from the current source. The value is recomputed
        /// first; then queued dependents run if this is the first known value, and the get script
        /// and display run when the value changed or an update was forced. Last, the pending edit
        /// is reconciled and the component is enabled again.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            // With no value stored yet, any incoming item counts as a change.
            var valueChanged = HasValue ? !item.Equals(YPValue) : true;

            if (DefaultSet)
            {
                DefaultSet = false;
                valueChanged = true;                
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

            UpdateValue();
            if (!ValueKnown)
            {
                ValueKnown = true;
                // Runs the OnGetValue script of each component that read this value while it was
                // still unknown.
                foreach (IScriptComponent viewModel in CallWhenValueKnown)
                {
                    viewModel.RunValueScript();
                }
            }



            if (valueChanged || update)
            {
                switch (Type)
                {
                    case "YPScript":
                        // A "YPScript" component keeps every value of the item: ValueCnt follows
                        // the item's count and the values are copied into slots 0 upward.
                        ValueCnt = item.Values.Count;
                        for (int x = 0; x < item.Values.Count; x++)
                        {
                            _Values[x] = item.Values[x];
                        }

                        break;
                    default:
                        break;
                }

                RunValueScript();
                UpdateDisplayValue();
            }

            // A pending edit that the device now confirms is dropped silently. Otherwise IsChecked
            // is re-raised so the view shows either the new device bit or the edit that is still
            // pending.
            if (EditChanged && CheckedValue.Equals(IsChecked))
            {
                ClearChanged();
            }
            else
            {
                RaisePropertyChanged("IsChecked");
            }

            // Re-enables the component after GetValue disabled it, allowing scripts and edit
            // notifications again.
            IsEnabled = true;
        }



        /// <summary>
        /// Writes the checked state into bit BitNr of the integer part of input. For example, input
        /// 5 with BitNr 1 (mask 2) and IsChecked true gives 7 in normal mode; in inverse mode the
        /// bit is cleared instead, giving 5.
        /// </summary>
        public double ApplyValue(double input)
        {
            int mask = 1 << BitNr;
            int newVal;

            if (IsInverse)
            {
                newVal = (int)input;
                newVal = (!IsChecked ? (newVal | mask) : (newVal & ~mask));
            }
            else
            {
                newVal = (int)input;
                newVal = (!IsChecked ? (newVal & ~mask) : (newVal | mask));
            }

            return ((double)newVal);
        }

        /// <summary>
        /// Reads the raw number from the value object using Format and the byte-swap flag, then
        /// maps it to engineering units. Assigning through the Value setter raises a notification
        /// whenever the result differs.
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

        #region Properties

        /// <summary>
        /// Names are matched case-insensitively, and unknown names return false. Integer and
        /// font-size values are parsed with the current culture and throw on malformed text, while
        /// the four scaling points are parsed with the invariant culture.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            var result = true;
            switch (name.ToLower())
            {
                case "value":
                    // A configured value counts as known, so readers of this component are not
                    // queued.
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
                case "font.name":
                    Font = value;
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Answers when the component name equals Name, otherwise asks the parent; returns null
        /// when there is no parent.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            return Name.Equals(component) ? GetPropertyValue(property) : ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Values are returned boxed, and null means an unknown name. "font.height" can be read as
        /// an alias of FontSize, but "componentcolor", "backgroundcolor" and "orientation" can only
        /// be set, not read here.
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
                case "font.size":
                case "font.height":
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

                default:
                    return null;
            }
        }

        /// <summary>
        /// An empty hook; overrides receive notices such as a "YPLevel" child's IsVisible change.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
        }

        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;

        }


        /// <summary>
        /// Passes the request up the parent chain. The top of the chain, which has no parent,
        /// broadcasts a SetPropertyMessage so the request can still reach the named component
        /// elsewhere.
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
                Messenger.Default.Send(new SetPropertyMessage(component, element, value));
            }
        }

        /// <summary>
        /// Unlike OnSetProperty, an unmatched name with no parent returns false and sends no
        /// message. The result of SetProperty is ignored, so a match returns true even for an
        /// unknown property.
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
        /// Type and Index come from the component record first, so a "type" entry in the property
        /// bag can still override them.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (var param in component.Properties)
            {
                SetProperty(param.Key, param.Value);
            }

            // Components narrower than 25 show no text. Because Text is then empty, a later
            // Caption assignment can fill it again.
            if (Width < 25)
                Text = "";
        }

        #endregion


        #region New Interfaces

        /// <summary>
        /// The component record must be stored before SetProperties runs, because SetDefault and
        /// ComponentID read it later.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
        }

        /// <summary>
        /// A name that neither matches nor has a parent to forward to is ignored.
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
        /// While this component's value is unknown, each other caller is queued once so its value
        /// script runs again when the value arrives. A component asking for itself gets the scaled
        /// Value, other callers get the raw unscaled number, and an unmatched name with no parent
        /// yields 0.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }

                return caller.Equals(this) ? Value : YPValue.GetValue(Format, SwapMsbLsb);
            }

            return (ParentComponent != null ? ParentComponent.GetComponentValue(targetName, caller) : 0);
        }

        /// <summary>
        /// Button-like types, this radio button included, keep their Text as a label. Every other
        /// type replaces Text with Value formatted through the mask.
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
        /// The order matters: the checked bit is applied first, then OnSetValue may adjust Value,
        /// and only then is Value clamped and converted back to measured units. With no stored
        /// value, the result is a fresh default-based object. Disabling the component blocks
        /// scripts until SetValue confirms the write.
        /// </summary>
        public YPAddressValue GetValue()
        {

            Value = ApplyValue(Value);

            RunScript(OnSetValue);

            var newvalue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)newvalue);

            IsEnabled = false;
            EditChanged = false;
            return result;
        }

        /// <summary>
        /// Text that cannot be parsed, or whose mask-scaled value falls outside an enabled Min/Max,
        /// is rejected. For example, with mask "##.#", "12.3" is checked as 123.
        /// </summary>
        private bool CheckValue(string newValue)
        {
            if (string.IsNullOrWhiteSpace(newValue))
                return false;

            double tryValue;
            if (TryGetOriginalValue(newValue, out tryValue))
            {
                if (HasMin && tryValue < Min)
                    return false;

                if (HasMax && tryValue > Max)
                    return false;
                return true;
            }

            return false;
        }

        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
            {
                return GetPropertyValue(propertyName);
            }
            return ParentComponent != null ? ParentComponent.GetComponentPropertyValue(componentName, propertyName) : null;
        }

        #endregion

        #region ''            Counts

        /// <summary>
        /// Each '#' or '*' is a digit placeholder, and any other character is taken as the
        /// separator. Placeholders after the first separator count as decimals, and the last
        /// separator seen is the one returned. For example, "###,##" gives 3, 2 and ','.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            var afterDot = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker)) return;
            foreach (var c in Masker)
            {
                if (c == '#' || c == '*')
                {
                    if (afterDot)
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
                    afterDot = true;
                }
            }
        }

        #endregion

        #region ''            Display Value Manipulation

        /// <summary>
        /// Value is treated as a count of the smallest decimal unit. With mask "##.##", 1234 gives
        /// pre 12 and post 34, formatted as "12.34", and -1234 gives "-12.34". A mask without
        /// decimals only pads: "###" turns 7 into "007".
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (!string.IsNullOrWhiteSpace(Masker))
            {
                int preCount, secCount;
                char sep;
                GetCounts(out preCount, out secCount, out sep);
                if (secCount > 0)
                {
                    double fract = Math.Pow(10, secCount);

                    double temp = value / fract;
                    bool negative = false;
                    if (temp < 0)
                    {
                        negative = true;
                        temp = temp * -1;
                    }
                    double pre = Math.Floor(temp);
                    double post = Math.Floor(Math.Abs(value) - pre * fract);


                    return (negative ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}",
                                                pre, sep, post);
                }
                return (string.Format("{0" + GetZeros(preCount) + "}", value));

            }
            return (string.Format("{0}", value));
        }

        /// <summary>
        /// Builds a custom format suffix such as ":00" for padding; a count of zero gives default
        /// formatting.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0) return "";
            string zeros = ":";
            for (int x = 0; x < count; x++)
            {
                zeros += "0";
            }
            return zeros;
        }

        /// <summary>
        /// Keeps only digits and '-', so grouping characters and other symbols are dropped: "1 234"
        /// becomes "1234".
        /// </summary>
        public string StripString(string value)
        {
            return new string((value.Where(c => char.IsDigit(c) || c == '-')).ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue. The text is split on the mask separator, the parts are
        /// rejoined with the current culture's decimal separator so that TryParse can read them,
        /// and the result is scaled up. For example, mask "##.##" turns "12.34" into 1234. Parts
        /// after the second are ignored.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue = 0;
                return false;
            }
            int preDotCount, postDotCount;
            char sep;
            GetCounts(out preDotCount, out postDotCount, out sep);

            string[] parts = value.Split(sep);
            var CorrectValueFormat = double.TryParse(parts.Length > 1
                    ? $"{StripString(parts[0])}{CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator}{StripString(parts[1])}"
                    : StripString(value), out newValue);

            if (CorrectValueFormat && postDotCount > 0)
            {
                var fract = Math.Pow(10, postDotCount);
                newValue = newValue * fract;
            }
            return CorrectValueFormat;
        }

        #endregion


        /// <summary>
        /// Maps a raw value linearly from the measured points to the engineering points. For
        /// example, measured 0–1000 against engineering 0–100 turns 500 into 50. Equal measured
        /// points, such as the zero defaults, leave the value unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            var calcValue = value;
            if ((MeasuredValue2 - MeasuredValue1) != 0)
            {
                calcValue = EngineeringValue1 + ((calcValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
            }
            return (calcValue);
        }

        /// <summary>
        /// The inverse of GetCalculatedValue: an engineering value of 50 becomes 500 for the ranges
        /// above. Clamping to Min and Max happens only when the engineering points differ, and it
        /// is applied before the conversion.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            var result = Input;
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (HasMax && result > Max)
                {
                    result = Max;
                }
                if (HasMin && result < Min)
                {
                    result = Min;
                }
                result = MeasuredValue1 + ((result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return (result);

        }



        /// <summary>
        /// A new or different address marks the value unknown. A missing address is created as
        /// read-write, and an existing one is updated in place. Returns whether the address is new
        /// or changed, or else the parent's answer for another component's name.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
            {
                ValueKnown = false;
            }
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, (int)YPAddress.AddressType.ReadWrite, false);
                    return true;
                }
                var changed = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);

                return changed;
            }
            return ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);
        }

        public virtual void Dispose()
        {
        }
    }
}
