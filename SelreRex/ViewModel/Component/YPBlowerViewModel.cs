/*
 * Keeps one screen component's raw address value and turns it into display text through a linear
 * measured-to-engineering scaling and an optional digit mask. It also picks one of the component's
 * references (image, color or text) from that value. Configuration arrives as string name/value
 * pairs through SetComponent and SetProperty. Live data arrives through SetValue, which rescales,
 * runs the OnGetValue Lua script, refreshes Text and then selects a reference or drives the
 * YPAnimate timer. Calls naming another component are handled here when the name matches and are
 * otherwise passed up the ParentComponent chain; SetComponent must run first, because many members
 * read ComponentData and ScreenData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Xml.Serialization;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;


using SelreRex.ViewModel;
using SelreRex.YPScript;
using DataModel.Model;
using Timer = System.Timers.Timer;
using DataModel.Data;
using SelreRex.Extensions;
using SelreRex.Messaging;
using DataModel.ViewModel;




namespace TorvoLia.ViewModel.Component
{
    public class YPBlowerViewModel : BaseViewModel, SelreRex.ViewModel.IYPBaseViewModel, DataModel.Model.IBase, IDisposable, SelreRex.ViewModel.IScriptComponent
    {
        protected YPReference _CurrentReference;

        /// <summary>
        /// Assigning through this setter only stores and notifies; the text, color and image side
        /// effects live in SetCurrent, which the selection methods use instead.
        /// </summary>
        public virtual YPReference CurrentReference
        {
            get { return _CurrentReference; }
            set { Set(ref _CurrentReference, value); }
        }

        /// <summary>
        /// Acts only when the reference really changes. A null reference clears Text for labels and
        /// combo boxes, an image reference starts loading its image, a color reference refreshes
        /// the computed CurrentColor binding, and a text reference copies its text into Text.
        /// </summary>
        private void SetCurrent(YPReference current)
        {
            // The property name is passed explicitly because this is not the property's own
            // setter, so the caller name could not supply it.
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                if (current == null)
                {
                    if (Type == "YPTextLabel" || Type == "YPComboBox") Text = "";
                }
                else
                {
                    if (current is YPImageReference)
                    {
                        SetCurrentImage((YPImageReference)current);
                        return;
                    }

                    if (current is YPColorReference)
                    {
                        RaisePropertyChanged("CurrentColor"); 
                        return;
                    }

                    if (current is YPTextReference)
                        Text = ((YPTextReference)current).Text;
                }
            }
        }

        /// <summary>
        /// Computed on every read, so it has no backing field; SetCurrent raises its change
        /// notification by hand whenever a color reference becomes current.
        /// </summary>
        public string CurrentColor
        {
            get {
                    return CurrentReference != null && CurrentReference is YPColorReference ? ((YPColorReference)CurrentReference).Color : null;
            }
        }

        private YPImageViewModel _CurrentImage;
        public YPImageViewModel CurrentImage
        {
            get { return _CurrentImage; }
            set { Set(ref _CurrentImage, value); }
        }

        /// <summary>
        /// True while a YPAnimate component is running its timer; UpdateOnValue compares this flag
        /// with bit 0 of the new value to detect start and stop.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Timer period in milliseconds; it is applied only when the timer is first created and
        /// only if positive, otherwise the System.Timers.Timer default applies.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Created lazily the first time animation starts and reused afterwards; Dispose releases
        /// it.
        /// </summary>
        private Timer AnimateTimer;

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

        /// <summary>
        /// Supplies the image list that SetCurrentImage searches; set by SetComponent.
        /// </summary>
        protected YPStationScreen ScreenData;
        /// <summary>
        /// Source of the base address, the property pairs and the reference list; most selection
        /// members read it without a null check.
        /// </summary>
        protected YPStationComponent ComponentData;

        private string _Font;
        private bool _FontWeight;
        private double _FontSize;
        private int _TextAlignment;
        private string _FontColor;

        public string Font
        {
            get { return _Font; }
            set { Set(ref _Font, value); }
        }

        public bool FontWeight
        {
            get { return _FontWeight; }
            set { Set(ref _FontWeight, value); }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set { Set(ref _FontSize, value); }
        }

        public int TextAlignment
        {
            get { return _TextAlignment; }
            set { Set(ref _TextAlignment, value); }
        }

        public string FontColor
        {
            get { return _FontColor; }
            set { Set(ref _FontColor, value); }
        }

        public Guid ChildAddress { get; set; }

        public Guid ComponentID
        {
            // Returns Guid.Empty until SetComponent has supplied component data.
            get {  return ComponentData != null ? ComponentData.ID : Guid.Empty; }
        }

        /// <summary>
        /// Slot 0 backs Value; for YPScript components SetValue copies every raw value into
        /// consecutive slots, so a script value may carry at most 10 entries.
        /// </summary>
        private double[] _Values = new double[10];

        private double[] _LocalVar = new double[6];

        public double[] LocalVars
        {
            get {  return _LocalVar; }
        }

        public double[] Values
        {
            get { return _Values; }
        }

        public double LocalVar
        {
            // The last of the six local slots doubles as the single LocalVar.
            get { return LocalVars[5]; }
            set { LocalVars[5] = value; }
        }

        /// <summary>
        /// Only meaningful for YPScript components; GetValueCnt reports 1 for every other type
        /// regardless of this field.
        /// </summary>
        private int _ValueCnt = 1;

        public int ValueCnt
        {
            get { return _ValueCnt; }
            set { _ValueCnt = value; }
        }
         
        
        public int DefaultValue { get; set; }

        private YPAddressValue _YPValue;

        protected YPAddressValue YPValue
        {
            // With no stored value the getter hands out a fresh YPAddressValue built from
            // DefaultValue on every read, so changes to that instance are not kept.
            get { return _YPValue != null ? _YPValue : new YPAddressValue(DefaultValue); }
            set { _YPValue = value; }
        }

        /// <summary>
        /// The raw slot 0 is the scaled engineering value, not the raw address value.
        /// </summary>
        public virtual double Value
        {
            set { Set(ref _Values[0], value); }
            get
            {
                // Until a real value has arrived, slot 0 is refreshed from the default-based
                // fallback on each read.
                if(!HasValue) _Values[0] = YPValue.Values[0];
                return _Values[0];
            }
        }

        public bool HasValue
        {
            get { return _YPValue != null; }
        }

        
        public bool HasAddress
        {
            get
            {
                return Address != null;
            }
        }

        public YPAddress Address { get; set; }

        /// <summary>
        /// Each component owns its own interpreter and passes itself to scripts as their context.
        /// </summary>
        private LuaInterpreter luaInterpreter = new LuaInterpreter();

        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                // BackgroundColor depends on this flag, so its binding is refreshed too whenever
                // transparency changes.
                if (Set(ref _IsTransparent, value))
                    RaisePropertyChanged("BackgroundColor");
            }
        }

        public string BackgroundColor
        {
            // The stored color is kept while transparent, so switching transparency off restores
            // it; transparent yields a fully transparent ARGB value.
            get { return IsTransparent ? "#00000000" :  _BackgroundColor; }
            set { Set(ref _BackgroundColor, value); }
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
            get { return Text; }
            // Only fills an empty or whitespace Text, so a caption never overwrites text that is
            // already set.
            set { if (string.IsNullOrWhiteSpace(Text)) Text = value; }
        }

        public SelreRex.ViewModel.IYPBaseViewModel ParentComponent { get; set; }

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
            set { Set(ref _Index, value); }
        }

        private bool _IsAddressEnabled = true;
        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set { Set(ref _IsAddressEnabled, value); }
        }

        public bool CanChangeReference
        {
            get
            {
                return ComponentData.References.Count > 1;
            }
        }

        private bool _IsVisible = true;
        public bool IsVisible
        {
            get
            {
                // A component with a group is hidden whenever the named group component reports
                // visible as false; a missing group or a null answer falls back to the component's
                // own flag.
                if (string.IsNullOrWhiteSpace(GroupName)) return _IsVisible;
                var groupVisible = GetPropertyValue(GroupName, "visible");
                if (groupVisible == null) return _IsVisible;
                if ((bool)groupVisible == false) return false;
                return _IsVisible;
            }
            // Only YPLevel components tell their parent that visibility changed, and only when the
            // flag actually changed and a parent exists.
            set { if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel")) ParentComponent.ParentPropertyChanged(Name, "IsVisible"); }
        }

        public virtual int Min { get; set; }

        public virtual int Max { get; set; }

        public string OnGetValue { get; set; }

        public string OnSetValue { get; set; }

        public string OnTimerValue { get; set; }

        public bool TimerDisabled { get; set; }

        /// <summary>
        /// updateOnSet decides whether every rescaled value immediately rewrites Text in
        /// UpdateValue; when false, Text is refreshed only on the changed or forced path of
        /// SetValue.
        /// </summary>
        public YPBlowerViewModel(bool updateOnSet = true)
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
            // Design mode gets a sample value, a yellow color reference and an empty image so that
            // the designer has something to render.
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference { Color = "#FFFF00" });
                CurrentImage = new YPImageViewModel();
            }
        }

        /// <summary>
        /// Type and Index are taken from the component first, then every stored pair goes through
        /// SetProperty, which may override them if the pairs include type or index.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;

            Index = component.Index;
            foreach (KeyValuePair<string, string> pair in component.Properties)
                SetProperty(pair.Key, pair.Value);
        }

        /// <summary>
        /// A matching name is handled here; otherwise the request climbs the parent chain, and only
        /// the root, which has no parent, broadcasts a SetPropertyMessage for some other listener
        /// to handle.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name))
                SetProperty(element, value);
            else
               if (ParentComponent != null)
                ParentComponent.OnSetProperty(component, element, value);
            else
                   Messenger.Default.Send(new SetPropertyMessage(component, element, value));
        }

        /// <summary>
        /// Returns true only when this component or some ancestor had the matching name; unlike
        /// OnSetProperty, nothing is broadcast when no one matches.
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
        /// Matching ignores case because the name is lowered first. Returns false for unknown
        /// names. Integer fields use int.Parse with the current culture and throw on malformed
        /// text, whereas the four scaling values are parsed with the invariant culture.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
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

                    // Both color and backgroundcolor write the same property.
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
                        // Boolean flags go through the string extension Parse.
                        FontWeight = value.Parse();
                        break;

                    case "font.color":
                        FontColor = value;
                        break;

                    // Setting visibility through here also triggers the YPLevel parent
                    // notification in the IsVisible setter.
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

                    // Only the reference or animation selection runs; the stored address value,
                    // the scaling and the scripts are left untouched.
                    case "value":
                        UpdateOnValue(int.Parse(value));
                        break;

                    case "interval":
                        Interval = int.Parse(value);
                        break;

                    default:
                        return false;
                }


            return true;
        }


        /// <summary>
        /// Returns null when neither this component nor any ancestor has the requested name.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if(Name.Equals(component))
                return GetPropertyValue(property);

            return ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Returns boxed values. font.height is accepted as a synonym of font.size. Names such as
        /// componentcolor, backgroundcolor and orientation, which SetProperty accepts, are not
        /// readable here and yield null.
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

                    // This goes through the Value getter, so a component without a stored value
                    // reports the DefaultValue-based figure.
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

                    // Reads the group-aware visibility, not just the component's own flag.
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
        /// Hook for container components; a single component ignores these notifications from its
        /// children.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
        }

        /// <summary>
        /// A single component answers nothing itself and relies on its parent, returning null at
        /// the root.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
        }


        

        /// <summary>
        /// Example: a YPScript whose last value carried 3 entries reports 3, while any other type
        /// always reports 1.
        /// </summary>
        public int GetValueCnt()
        {
            if (Type.Equals("YPScript"))
                return ValueCnt;

            return 1;
        }

        /// <summary>
        /// The index is 1-based. Example: with a count of 3, nr 2 returns slot 1, while nr 0 or nr
        /// 4 falls back to Value.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr > 0 && GetValueCnt() >= nr)
            {
                return Values[nr - 1];
            }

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
        

        /// <summary>
        /// Runs the OnGetValue script, which is the one used when a new value has arrived;
        /// OnSetValue runs in GetValue before writing back.
        /// </summary>
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        protected void RunScript(string script)
        {
            // Scripts are skipped for disabled components and blank scripts. Any exception is
            // published as a ServiceScriptExceptionEvent naming the component and its parent, so a
            // failing script does not stop the caller.
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception e)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name, script));
                }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }

        /// <summary>
        /// Storing a fresh YPAddressValue first makes HasValue true, so the following call works on
        /// a kept instance; update is forced because the item is compared with itself.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (!HasValue) YPValue = new YPAddressValue();
            YPValue.SetValue(newValue);
            SetValue(YPValue, true);
        }

        /// <summary>
        /// Clears any value, reapplies the configured properties and base address, marks the value
        /// unknown and arms DefaultSet so that the next SetValue counts as a change even if equal.
        /// </summary>
        public virtual void SetDefault()
        {
            if (HasValue) SetValue(0);
            SetProperties(ComponentData);
            Address = ComponentData.BaseAddress;
            ValueKnown = false;
            DefaultSet = true;
        }

        /// <summary>
        /// Fires when the held address value changes on its own, so the scaled Value follows it
        /// without a new SetValue call.
        /// </summary>
        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        /// <summary>
        /// The change test runs before the new item is stored, because afterwards the comparison
        /// would always match.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            var isChanged = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                DefaultSet = false;
                isChanged = true;
            }


            // Unhooking the old item first keeps a replaced value from still driving this
            // component.
            if (YPValue != null)
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            
            YPValue = item;

            if (YPValue != null)
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            
            // Scaling runs before any script so that scripts and queued callers see the new
            // engineering value.
            UpdateValue();


            // The first value to arrive reruns the value scripts of every component that read this
            // one while it was unknown.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (IScriptComponent item1 in CallWhenValueKnown)
                    item1.RunValueScript();
            }
           
            // The script and the Text refresh run only when the value changed, a default reset is
            // pending or the caller forces it; reference selection below runs every time.
            if (isChanged || update)
            {
                switch (Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int i = 0; i < item.Values.Count; i++)
                            _Values[i] = item.Values[i];

                        break;
                }
                RunValueScript();
                UpdateDisplayValue();
            }

            UpdateOnValue((int) Value);
        }

        /// <summary>
        /// Converts the raw value, read according to Format and the byte-order flag, into
        /// engineering units.
        /// </summary>
        private void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));

            if (UpdateOnSetValue)  UpdateDisplayValue();
        }
        
        /// <summary>
        /// Prefers the reference flagged as default and otherwise takes the first in the list; an
        /// empty list leaves the current reference unchanged.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var reference = ComponentData.References.FirstOrDefault(x => x.IsDefault);
                if (reference == null)
                {
                    reference = ComponentData.References.FirstOrDefault();

                }
                if (reference != null)
                {
                    SetCurrent(reference);
                }
            }
        }

        /// <summary>
        /// The current reference is kept while it is a non-default one that still matches the
        /// value. Otherwise the first non-default reference whose IsSet accepts the value wins, and
        /// if none does the default or first reference is used.
        /// </summary>
        public void SetNew(int value)
        {
            if (CurrentReference == null || CurrentReference.IsDefault || !CurrentReference.IsSet((byte) value))
            {
                var found = false;

                foreach (YPReference anitem in ComponentData.References.Where(anitem => !anitem.IsDefault))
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
        /// Steps to the next reference and wraps to index 1, not 0, so cycling skips the first
        /// entry; a current reference not in the list gives index 0.
        /// </summary>
        public void SetNext()
        {
            var idx = ComponentData.References.IndexOf(CurrentReference);
            idx++;
            if (idx >= ComponentData.References.Count) idx = 1;
            SetCurrent(ComponentData.References[idx]);
        }

        /// <summary>
        /// Images are shared view models looked up in the service locator by image id; one not yet
        /// loaded is filled from this screen's image list before being shown. Needs ScreenData, so
        /// it depends on SetComponent.
        /// </summary>
        public async void SetCurrentImage(YPImageReference reference)
        {
           var image =  ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
           if (!image.Loaded)
           {
               YPImageValue temp = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
               if (temp != null)
               {
                   await image.SetImage(temp);
               }

           }
           
           CurrentImage = image;
        }

        /// <summary>
        /// Input-style components keep their own Text; every other type shows the formatted
        /// engineering value.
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
        /// Runs OnSetValue so that a script can adjust Value, then converts it back to raw units
        /// and writes it into the held address value, which is mutated and returned rather than
        /// copied. Without a stored value the write lands in a temporary default-based instance.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);
            double v = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int) v);

            return result;
        }


        /// <summary>
        /// Same name routing as GetPropertyValue, returning null when no component in the chain
        /// matches.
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
        /// Splits the mask into digit counts: each '#' or '*' counts toward the integer part until
        /// the first other character, and every placeholder after it counts as a decimal. The
        /// separator is the last non-placeholder character seen. Example: "###.##" gives 3, 2 and
        /// '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            var preSep = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;

            if (string.IsNullOrWhiteSpace(Masker)) return;
            foreach (var t in Masker)
            {
                if (t == '#' || t == '*')
                {
                    if (preSep) secCount++;
                    else preCount++;
                }
                else
                {
                    seperator = t;
                    preSep = true;
                }
            }
        }

        /// <summary>
        /// The integer value carries its decimals implicitly. Example with "###.##" and 12345:
        /// multiplier 100, integer part 123, remainder 45, giving "123.45"; 5 gives "000.05";
        /// -12345 gives "-123.45".
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return string.Format("{0}", value);
            }

            int preCount;
            int secCount;
            char seperator;

            GetCounts(out preCount, out secCount, out seperator);

            if (secCount > 0)
            {
                double multiplier = Math.Pow(10, secCount);
                var scaledValue = value / multiplier;
                var isNegative = scaledValue < 0;
                if (scaledValue < 0) scaledValue = scaledValue * -1;
                double pre = Math.Floor(scaledValue);
                // The remainder is computed from the absolute value so that the decimal digits
                // stay positive for negative inputs.
                double post = Math.Floor(Math.Abs(value) - pre*multiplier);
                return (isNegative ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}",
                                     pre, seperator, post);
            }

            // With no decimal placeholders the value is only zero-padded, e.g. "###" and 7 give
            // "007".
            return string.Format("{0" + GetZeros(preCount) + "}", value);

        }

        /// <summary>
        /// Builds a format suffix such as ":000" for 3, or nothing for 0 so that the format item
        /// stays plain.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0) return "";

            var zeros = ":";
            for (var i = 0; i < count; i++) zeros += "0";

            return zeros;
        }

        /// <summary>
        /// Keeps only digits and minus signs, dropping grouping characters, units and spaces.
        /// </summary>
        public string StripString(string value)
        {
            return new string(value.Where(c => char.IsDigit(c) || c == '-')
                .ToArray());
        }

        /// <summary>
        /// Inverse of GetDisplayValue. Example with "###.##": "123.45" is split on '.', both parts
        /// are stripped and joined with the current culture's decimal separator, parsed to 123.45
        /// and multiplied by 100 to 12345. Blank input returns false with 0.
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

            // Any parts after the second are ignored; with no separator in the text the whole
            // string is stripped and parsed.
            string[] values = value.Split(seperator);

            var result = double.TryParse(values.Length > 1
                                             ? String.Format("{0}{1}{2}", StripString(values[0]),
                                                             CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                                                             StripString(values[1]))
                                             : StripString(value), out newValue);

            if (result && secCount > 0)
            {
                //need to adjust decimals
                var multiplier = Math.Pow(10, secCount);
                newValue = newValue*multiplier;
            }

            return result;
        }

        /// <summary>
        /// Linear map from the measured range to the engineering range. Example with M1 0, M2 1000,
        /// E1 0, E2 100: raw 500 becomes 50. Equal measured bounds leave the value unscaled instead
        /// of dividing by zero.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            //(V2-V1) * (X-M1) / (M2-M1) + V1
            double Result = value;

            if (MeasuredValue2 - MeasuredValue1 != 0)
                Result = EngineeringValue1 + (Result - MeasuredValue1)*((EngineeringValue2 - EngineeringValue1)/(MeasuredValue2 - MeasuredValue1));

            return Result;
        }

        /// <summary>
        /// Reverse of GetCalculatedValue: with the same ranges, 50 becomes 500. Clamping to Min and
        /// Max happens first, and both steps apply only when the engineering bounds differ;
        /// otherwise the input passes through unchanged.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            //			(M2-M1) * (X-V1) / (V2-V1) + M1
            double Result = Input;

            if (EngineeringValue2 - EngineeringValue1 != 0)
            {
                if (Result > Max)
                    Result = Max;

                if (Result < Min)
                    Result = Min;

                Result = MeasuredValue1 + (Result - EngineeringValue1)*((MeasuredValue2 - MeasuredValue1)/(EngineeringValue2 - EngineeringValue1));
            }

            return Result;
        }


        /// <summary>
        /// A matching component marks its value unknown whenever it gets its first address or a
        /// different one, so dependants are requeued. Returns true for a new or changed address,
        /// false when unchanged, and otherwise the answer of the parent chain.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
                ValueKnown = false;

            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false );
                    return true;
                }
                var result = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);

                return result;
            }

            return ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);     
        }

        #region values
        /// <summary>
        /// Armed by SetDefault and consumed by the next SetValue, which then treats the value as
        /// changed.
        /// </summary>
        private bool DefaultSet { get; set; }
        /// <summary>
        /// Passed to the address value when reading it, selecting how the raw value is interpreted;
        /// also settable through the format property.
        /// </summary>
        private int Format { get; set; }
        protected virtual int BitNr { get; set; }

        protected bool IsInverse { get; set; }
        private double MeasuredValue1 { get; set; }

        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }

        private double EngineeringValue2 { get; set; }

        private bool SwapMsbLsb { get; set; }

        /// <summary>
        /// Digit mask used for display and parsing, such as "###.##"; blank means plain formatting.
        /// </summary>
        private string Masker { get; set; }

        /// <summary>
        /// Components that asked for this value before it was known; SetValue reruns their value
        /// scripts when the first value arrives.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; } 

        /// <summary>
        /// False until the first SetValue and again after SetDefault or an address change.
        /// </summary>
        private bool ValueKnown;
        private bool UpdateOnSetValue;
        #endregion

        public virtual void Dispose()
        {
            AnimateTimer?.Dispose();
            return;
        }

        /// <summary>
        /// Order matters: the component data must be stored before the address, properties and
        /// reference selection read it.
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
        /// Routes by name up the parent chain; a name matched by no one is silently dropped.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if(Name.Equals(componentName))
                SetValue(value);
            else if(ParentComponent != null)
                ParentComponent.SetComponentValue(componentName, value);
        }

        /// <summary>
        /// A caller asking before the value is known is queued once, unless it is this component
        /// itself, so it can be rerun later. A self read returns the engineering Value directly;
        /// other callers get the raw value through GetValue, which also runs OnSetValue. Returns 0
        /// when no component in the chain matches.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if(!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                    CallWhenValueKnown.Enqueue(caller);

                if (caller.Equals(this))
                    return Value;

                return GetValue().GetValue(Format,SwapMsbLsb);
            }

            return ParentComponent != null ? ParentComponent.GetComponentValue(targetName, caller) : 0;
        }

        /// <summary>
        /// For YPAnimate, bit 0 of the value starts or stops the timer, acting only when the bit
        /// differs from Enabled; stopping also returns to the default reference. Every other type
        /// picks a reference from the value, but only when it has more than one.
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
                        SetNew(newValue);
                    break;
            }
        }

        /// <summary>
        /// Advances one reference per tick; System.Timers.Timer raises Elapsed on a thread pool
        /// thread, so the reference change and its notifications happen off the UI thread.
        /// </summary>
        void AnimateTimer_Tick(object sender, EventArgs e)
        {
            SetNext();
        }
    }
}
