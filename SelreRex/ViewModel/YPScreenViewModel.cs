/*
 * Represents one screen of station components: it loads the screen definition through the data
 * service, builds one child view model per component in ImageItems, and passes live address values
 * and script calls on to those children. LoadScreenAsync fills ImageItems first; StartUpdateAsync
 * then registers the messenger handlers and asks the service to start pushing updates, and
 * StopUpdateAsync unregisters them and stops the updates. OnlineState is shared by every request
 * path: MakeRequest, HandleErrorResponse and the success branches all write it. For editing,
 * PrepareBeingShowed resets the send button and the changed flags, edit notifications re-enable
 * that button, and GetChangedData collects the values that RequestSetDataAsync sends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using DataModel.Data;
using DataModel.Model;
using DataLibrary.DataContext;
using SelreRex.Extensions;
using SelreRex.Messaging;
using TorvoLia.ViewModel.Component;
using TorvoLia.ViewModel;

namespace SelreRex.ViewModel
{
    public class YPScreenViewModel : YPBaseViewModel
    {
		/// <summary>
		/// Uses Caption when it has non-whitespace text and otherwise Name, then applies
		/// FirstToLower; with an empty Caption and a Name of "Main", the result is
		/// FirstToLower("Main").
		/// </summary>
		public string ScreenName => (string.IsNullOrWhiteSpace(Caption) ? Name : Caption).FirstToLower();
		/// <summary>
		/// Child view models of this screen. SetScreen adds to it on the dispatcher, and the lookup
		/// methods below search it in order, comparing Name with case-sensitive string equality.
		/// </summary>
		public ObservableCollection<IYPBaseViewModel> ImageItems { get; set; }
		private DataModel.Data.YPImageErrorResponseMessage.YPImageStatusType _OnlineState;

        private IDataService DataContext { get; set; }
        private IDispatcher Dispatcher { get; set; }

        public bool IsLoaded { get; set; }
        public bool Available { get; set; }

        public bool Online
        {
            // Counts DeviceNotSupported as online as well as Ok; every other status is offline.
            // This property has no field, so its change notification is raised from the
            // OnlineState setter.
            get { return OnlineState == YPImageErrorResponseMessage.YPImageStatusType.Ok || OnlineState == YPImageErrorResponseMessage.YPImageStatusType.DeviceNotSupported; }
        }

        public YPImageErrorResponseMessage.YPImageStatusType OnlineState
        {
            get { return _OnlineState; }
            set
            {
                // The Online notification and OnOnlineStateChanged follow only when Set reports a
                // real change, so writing the same status again raises neither.
                if (Set(ref _OnlineState, value))
                {
                    RaisePropertyChanged("Online");
					OnOnlineStateChanged?.Invoke(this, OnlineState);
                }
            }
        }

        public event OnlineStateChanged OnOnlineStateChanged;

		/// <summary>
		/// Chains to the main constructor with no data service and no dispatcher; the request and
		/// update methods use both.
		/// </summary>
		public YPScreenViewModel()
			: this(null, null)
		{
		}

		/// <summary>
		/// Marks this constructor as the one SimpleIoc uses when it resolves the view model.
		/// </summary>
		[PreferredConstructor]
		public YPScreenViewModel(IDataService context, IDispatcher dispatcher)
			: base()
		{
			DataContext = context;
			Dispatcher = dispatcher;
			ImageItems = new ObservableCollection<IYPBaseViewModel>();
			IsLoaded = false;

			// In the designer the screen is filled with sample components on a 500 by 400 area,
			// and no service call is made.
			if (IsInDesignMode)
			{
				OnlineState = YPImageErrorResponseMessage.YPImageStatusType.Ok;

				Width = 500;
				Height = 400;

				ImageItems.Add(new YPBaseScriptViewModel(true) { Type = "YPLabel", Text = "YP Label", IsTransparent = true, Height = 25, Width = 100, Top = 20, Left = 15, Index = 1 });
				ImageItems.Add(new YPButtonViewModel(true) { Type = "YPButton", Text = "YP Button", Height = 25, Width = 100, Top = 50, Left = 15, Index = 2});
				ImageItems.Add(new YPEditBoxViewModel(true) { Type = "YPEdit", Text = "YP Edit", Height = 25, Width = 100, Top = 80, Left = 25, Index = 3, IsEnabled = true});
				ImageItems.Add(new YPRadioButtonViewModel(true) { Type = "YPRadioButton", Text = "YP RadioButton", Height = 15, Width = 120, Top = 15, Left = 175, Index = 5});
				ImageItems.Add(new YPCheckBoxViewModel(true) { Type = "YPCheckBox", Text = "YP CheckBox", Height = 15, Width = 120, Top = 40, Left = 175, Index = 6});
				ImageItems.Add(new YPLevelViewModel(true) { Type = "YPLevel", Text = "YP Level", Height = 100, Width = 100, Top = 170, Left = 10, Index = 8, Min = 0, Max = 100, Value = 40, BackgroundColor = "#FF0B0B61" });
				ImageItems.Add(new YPLevelViewModel(true) { Type = "YPLevelSetPointIndicator", Text = "YP LevelSetPointIndicator", Height = 25, Width = 20, LevelParentHeight = 100, LevelParentWidth = 100, Top = 170, Left = 10, Index = 9, Min = 0, Max = 100, Value = 50, BackgroundColor = "#FF58FAF4"});
			}
		}


		/// <summary>
		/// Returns the property of the first child whose Name equals componentName, or null when no
		/// child matches.
		/// </summary>
		public override object GetOtherValue(string componentName, string propertyName)
		{
			for (int i = 0; i < ImageItems.Count; i++)
			{
				if (ImageItems[i].Name.Equals(componentName))
					return ImageItems[i].GetPropertyValue(propertyName);
			}

			return null;
		}

		/// <summary>
		/// Handles SetPropertyMessage. It changes only the first child with a matching name, while
		/// SetPropertyValue changes every match.
		/// </summary>
		private void OnSetProperty(SetPropertyMessage obj)
		{
			var component = ImageItems.FirstOrDefault(x => x.Name.Equals(obj.ComponentName));
			if (component != null)
				component.SetProperty(obj.PropertyName, obj.Value);
		}

        /// <summary>
        /// A list response proves the service answered, so the state goes to Ok before the values
        /// are applied; any other response is turned into a status by HandleErrorResponse.
        /// </summary>
        private async void OnScreenUpdates(ServiceMessage response)
        {
            if (response is ServiceListResponseMessage<YPAddressValue>)
            {
                OnlineState = YPImageErrorResponseMessage.YPImageStatusType.Ok;

                ServiceListResponseMessage<YPAddressValue> changeValuesResponse = response as ServiceListResponseMessage<YPAddressValue>;
                await UpdateValues(changeValuesResponse.List);
            }
            else
            {
                HandleErrorResponse(response);
            }
        }
        
        /// <summary>
        /// An image error carries its own status, a data error maps to InfluxdbServiceError, and
        /// every other response type maps to HttpServiceError.
        /// </summary>
        private void HandleErrorResponse(ServiceMessage response)
        {
            if (response is YPImageErrorResponseMessage)
                OnlineState = (response as YPImageErrorResponseMessage).ImageError;
            else if (response is ServiceDataErrorMessage)
                OnlineState = YPImageErrorResponseMessage.YPImageStatusType.InfluxdbServiceError;
            else
                OnlineState = YPImageErrorResponseMessage.YPImageStatusType.HttpServiceError;
        }


        /// <summary>
        /// Runs on the thread pool. For each incoming value it finds every child bound to that
        /// address and awaits each SetValue on the dispatcher, so the values land in list order and
        /// several children can share one address.
        /// </summary>
        public async Task UpdateValues(List<YPAddressValue> values)
        {
            await Task.Run(async () =>
            {
                foreach (var value in values)
                {
                    // HasAddress is checked first, so Address is read only on children that have
                    // one.
                    var components = ImageItems.Where(item => item.HasAddress && item.Address.Equals(value.Address));

                    foreach (var component in components)
                    {
                        if (component == null)
                            continue;

                        await Dispatcher.InvokeAsync(() =>
                        {
                            try
                            {
                                component.SetValue(value, true);
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                }

                // Raised once per batch, after all values are applied, and also when the list is
                // empty.
                Dispatcher.Invoke(RaiseScreenUpdateEvent);
			});
        }

        public event EventHandler ScreenUpdateEvent;

        /// <summary>
        /// Always passes this screen as the sender, whatever sender argument it receives.
        /// </summary>
        protected virtual void OnScreenUpdateEvent(object sender, EventArgs e)
        {
            ScreenUpdateEvent?.Invoke(this, e);
        }

        private void RaiseScreenUpdateEvent()
        {
            OnScreenUpdateEvent(this, EventArgs.Empty);
        }
        
        public override void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            base.SetComponent(screen, component);

            // Raised after the base has applied the definition, so bindings read ScreenName again
            // from the new Name or Caption.
            RaisePropertyChanged("ScreenName");
        }
        
        private async Task SetScreen(YPStationScreen screen)
        {
            // The screen itself is also a component, so it is passed both as the screen and as its
            // own component definition.
            SetComponent(screen, screen);

            List<IYPBaseViewModel> updates = new List<IYPBaseViewModel>();

            foreach (YPStationComponent item in screen.ComponentList)
            {
				// A new view model is made for each entry, and its settings are applied on the
				// dispatcher before the Contains check.
				IYPBaseViewModel viewModel = CreateComponentViewModel(item);

				Dispatcher.Invoke(() =>
				{
					viewModel.SetComponent(screen, item);
				});

				// New entries are gathered first and then added in one dispatcher call, not one UI
				// round trip per component.
				if (!ImageItems.Contains(viewModel))
					updates.Add(viewModel);
            }

            await Dispatcher.InvokeAsync(() =>
            {
                foreach (IYPBaseViewModel item in updates)
                {
                    ImageItems.Add(item);
                    // Links each child back to this screen once it is in ImageItems.
                    item.ParentComponent = this;
                }
            });
        }

        /// <summary>
        /// Chooses the view model class by an exact, case-sensitive Type match; an unknown type
        /// still gets a plain YPBaseViewModel, so every component in the definition gets an entry.
        /// </summary>
        private IYPBaseViewModel CreateComponentViewModel(YPStationComponent item)
		{
			switch (item.Type)
			{
				case "YPDemoButton":
					return new YPDemoButtonViewModel(true);
				case "YPButton":
					return new YPButtonViewModel(true);
				case "YPHotImage":
					return new YPHotImageViewModel(true);
				case "YPLabel":
					return new YPLabelViewModel(true);
				case "YPScript":
					return new YPBaseScriptViewModel(true);
				case "YPAnimate":
					return new YPAnimateViewModel(true);
				case "YPPicture":
					return new YPPictureViewModel(true);
				case "YPLed":
					return new YPLedViewModel(true);
				case "YPTextLabel":
					return new YPTextLabelViewModel(true);
				case "YPValve":
					return new YPValveViewModel(true);
				case "YPHeater":
					return new YPHeaterViewModel(true);
				case "YPPump":
					return new YPPumpViewModel(true);
				case "YPBlower":
					return new YPBlowerViewModel(true);
				case "YPComboBox":
					return new YPComboBoxViewModel(true);
				case "YPLevel":
					return new YPLevelViewModel(true);
				case "YPLevelSetPointIndicator":
					return new YPLevelSetPointIndicatorViewModel(true);
				case "YPEdit":
					return new YPEditBoxViewModel(true);
				case "YPRadioButton":
					return new YPRadioButtonViewModel(true);
				case "YPCheckBox":
					return new YPCheckBoxViewModel(true);
				default:
					return new YPBaseViewModel();
			}
		}

		/// <summary>
		/// Only ever enables the send button. It does so when some edit component has EditChanged
		/// set; a radio button whose Type is "YPRadioButton" counts only while it is checked, while
		/// every other edit component counts on EditChanged alone.
		/// </summary>
		private void OnEditChangedMessage(NotifyEditChangedMessage obj)
		{
			YPButtonViewModel sendButton = ImageItems.Where(item => item is YPButtonViewModel && (item as YPButtonViewModel).IsSendButton).Select(item => item as YPButtonViewModel).FirstOrDefault();
			if (sendButton != null)
			{
				IEditComponent changed = ImageItems.Where(item => item is IEditComponent && (item as IEditComponent).EditChanged && (!(item is YPRadioButtonViewModel) || !item.Type.Equals("YPRadioButton") || (item as YPRadioButtonViewModel).IsChecked)).Select(item => item as IEditComponent).FirstOrDefault();
				if (changed != null)
				{
					sendButton.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Returns at once. The background task disables the send button and clears every changed
		/// flag on the dispatcher, so a screen that has just been shown starts with nothing to
		/// send.
		/// </summary>
		public void PrepareBeingShowed()
		{
			Task.Run(() =>
			{
				YPButtonViewModel sendButton = ImageItems.Where(c => c is YPButtonViewModel && (c as YPButtonViewModel).IsSendButton).Select(s => s as YPButtonViewModel).FirstOrDefault();
				if (sendButton != null)
				{
					Dispatcher.Invoke(()=> sendButton.IsEnabled = false);
				}

				foreach (IEditComponent component in ImageItems.Where(x => x is IEditComponent && (x as IEditComponent).EditChanged).Select(s => s as IEditComponent))
				{
					Dispatcher.Invoke(() => component.ClearChanged());
				}
			});
		}

		/// <summary>
		/// Calls SetDefault on every YPValueViewModel child, on the calling thread.
		/// </summary>
		public void ShowDefaults()
		{
			foreach (YPValueViewModel component in ImageItems.Where(item => item is YPValueViewModel).Select(item => item as YPValueViewModel))
			{
				component.SetDefault();
			}
		}

		/// <summary>
		/// Runs CheckValue on the edit boxes first, so their checks take place before EditChanged
		/// is read. It then reports each changed checked radio group once, through its active
		/// button, and afterwards every other changed component. Null values, and values the list
		/// already contains, are skipped.
		/// </summary>
		public List<YPAddressValue> GetChangedData()
		{
			List<YPAddressValue> result = new List<YPAddressValue>();

			foreach (YPEditBoxViewModel editComponent in ImageItems.Where(item => item is YPEditBoxViewModel).Select(item => item as YPEditBoxViewModel).ToList())
			{
				editComponent.CheckValue();
			}

			List<IEditComponent> allComponents = ImageItems.Where(item => item is IEditComponent && (item as IEditComponent).EditChanged).Select(item => item as IEditComponent).ToList();

			// Example: changed buttons R1 (checked), R2 and R3 in group A give
			// R3.ApplyValue(R2.ApplyValue(R1.ApplyValue(R1.Value))). That value is stored in all
			// three buttons, they are removed from the list, and R1.GetValue() is reported. Group
			// members with no pending change are not part of allComponents, so they are not folded
			// in.
			foreach (YPRadioButtonViewModel activeRB in allComponents.Where(item => item is YPRadioButtonViewModel && (item as YPRadioButtonViewModel).Type.Equals("YPRadioButton") && (item as YPRadioButtonViewModel).IsChecked).Select(item => item as YPRadioButtonViewModel).ToList())
			{
				Double value = activeRB.ApplyValue(activeRB.Value);

				foreach (YPRadioButtonViewModel otherRB in allComponents.Where(item => item is YPRadioButtonViewModel && (item as YPRadioButtonViewModel).GroupName.Equals(activeRB.GroupName) && !(item as YPRadioButtonViewModel).IsChecked).Select(item => item as YPRadioButtonViewModel))
				{
					value = otherRB.ApplyValue(value);
				}

				// ToList takes a snapshot, because the loop removes entries from allComponents
				// while it runs.
				foreach (YPRadioButtonViewModel otherRB in allComponents.Where(item => item is YPRadioButtonViewModel && (item as YPRadioButtonViewModel).GroupName.Equals(activeRB.GroupName)).Select(item => item as YPRadioButtonViewModel).ToList())
				{
					otherRB.Value = value;
					allComponents.Remove(otherRB);
				}

				YPAddressValue addressValue = activeRB.GetValue();
				if (addressValue != null && !result.Contains(addressValue))
					result.Add(addressValue);
			}

			foreach (IEditComponent component in allComponents)
			{
				YPAddressValue addressValue = component.GetValue();
				if (addressValue != null && !result.Contains(addressValue))
					result.Add(addressValue);
			}

			return result;
		}

		public List<YPAddress> GetAddressList()
		{
			// Distinct uses the equality of YPAddress, so children bound to the same address yield
			// one entry.
			return ImageItems.Where(item => item.HasAddress).Select(item => item.Address).Distinct().ToList();
		}

        /// <summary>
        /// Receives updates sent with this screen's ID as the messenger token.
        /// </summary>
        private async void OnScreenUpdateMessage(ServiceDataUpdateMessage<YPAddressValue> obj)
        {
            await UpdateValues(obj.Updates);
        }

        private void OnServiceErrorMessage(ServiceDataErrorMessage obj)
        {
            // The state change runs on the dispatcher, so the Online and OnlineState notifications
            // reach bindings on the UI thread.
            Dispatcher.Invoke(() =>
            {
                HandleErrorResponse(obj);
            });
        }

        /// <summary>
        /// IsLoaded is set before the request, so later or repeated calls never load twice and just
        /// return Available. A failed load leaves IsLoaded true and Available false.
        /// </summary>
        public async Task<bool> LoadScreenAsync(ServiceRequestProcessScreen serviceRequestLocationScreen, CancellationToken token)
        {
            if (!IsLoaded)
            {
                IsLoaded = true;

                // The request and SetScreen run on the thread pool; SetScreen sends its UI work to
                // the dispatcher itself.
                bool loaded = await Task.Run(async () =>
                {
                    ServiceMessage response = await MakeRequest(serviceRequestLocationScreen, token);
					
					if (response is ServiceItemResponseMessage<YPStationScreen>)
					{
						await SetScreen((response as ServiceItemResponseMessage<YPStationScreen>).Item);
						return true;
					}

                    return false;
				});

                Available = loaded;
            }

            return Available;
        }

        public void SetReadOnly(bool value = true)
        {
            foreach (YPButtonViewModel component in ImageItems.Where(component => component is YPButtonViewModel).Select(component => component as YPButtonViewModel))
            {
                component.SetReadOnly(value);
            }
        }

        public async Task<bool> StartUpdateAsync(ServiceRequestProcessStartDataUpdates serviceRequestScreenUpdates, CancellationToken token)
        {
            // The first three handlers use ID as a token, so only messages sent with this screen's
            // ID reach them. SetPropertyMessage is registered without a token.
            Messenger.Default.Register<ServiceDataUpdateMessage<YPAddressValue>>(this, ID, OnScreenUpdateMessage);
            Messenger.Default.Register<ServiceDataErrorMessage>(this, ID, OnServiceErrorMessage);
            Messenger.Default.Register<NotifyEditChangedMessage>(this, ID, OnEditChangedMessage);
            Messenger.Default.Register<SetPropertyMessage>(this, OnSetProperty);

            ServiceMessage response = await MakeRequest(serviceRequestScreenUpdates, token);

            if (response is ServiceOkResponse)
                OnlineState = YPImageErrorResponseMessage.YPImageStatusType.Ok;
            else
                HandleErrorResponse(response);

            // Returns Online, not a check for Ok, so a DeviceNotSupported status also gives true.
            return Online;
        }

        public async Task StopUpdateAsync(ServiceRequestProcessStopDataUpdates serviceRequestCancelScreenUpdates, CancellationToken token)
        {
            // Handlers are removed before the stop request, so no pushed update or error reaches
            // this screen after this point.
            Messenger.Default.Unregister<ServiceDataUpdateMessage<YPAddressValue>>(this, ID);
            Messenger.Default.Unregister<ServiceDataErrorMessage>(this, ID);
			Messenger.Default.Unregister<NotifyEditChangedMessage>(this, ID);
			Messenger.Default.Unregister<SetPropertyMessage>(this);

			// The stop request is sent only while the state is Ok.
			if (OnlineState == YPImageErrorResponseMessage.YPImageStatusType.Ok)
                await MakeRequest(serviceRequestCancelScreenUpdates, token);
        }

        public async Task<bool> RequestSetDataAsync(ServiceRequestProcessSetData serviceRequestSetData, CancellationToken token)
        {
			// An empty change set counts as success, and no request is sent.
			if (serviceRequestSetData.ChangedData.Count == 0)
				return true;

			YPButtonViewModel sendButton = ImageItems.Where(item => item is YPButtonViewModel && (item as YPButtonViewModel).IsSendButton).Select(item => item as YPButtonViewModel).FirstOrDefault();
			if (sendButton != null)
				sendButton.IsLoading = true;

			ServiceMessage response = await MakeRequest(serviceRequestSetData, token);

			if (sendButton != null)
				sendButton.IsLoading = false;

			// Only a list response counts as success. It disables the send button and applies the
			// values the service returned; any other response returns false and leaves the button
			// as it was.
			if (response is ServiceListResponseMessage<YPAddressValue>)
            {
				if (sendButton != null)
					sendButton.IsEnabled = false;

				ServiceListResponseMessage<YPAddressValue> changeValuesResponse = response as ServiceListResponseMessage<YPAddressValue>;
                await UpdateValues(changeValuesResponse.List);

                return true;
            }

            return false;
        }

		/// <summary>
		/// Shows the reset button as loading during the request, and reports success only for a
		/// ServiceOkResponse.
		/// </summary>
		public async Task<bool> RequestResetAsync(ServiceRequestProcessReset serviceRequestReset, CancellationToken token)
		{
			YPButtonViewModel resetButton = ImageItems.Where(item => item is YPButtonViewModel && (item as YPButtonViewModel).IsResetButton).Select(item => item as YPButtonViewModel).FirstOrDefault();
			if (resetButton != null)
				resetButton.IsLoading = true;

			ServiceMessage response = await MakeRequest(serviceRequestReset, token);

			if (resetButton != null)
				resetButton.IsLoading = false;

			if (response is ServiceOkResponse)
				return true;

			return false;
		}

		/// <summary>
		/// Every service call passes through here. An image error response updates OnlineState
		/// before the caller sees it; any other response is returned without changing the state.
		/// </summary>
		public async Task<ServiceMessage> MakeRequest(ServiceRequest msg, CancellationToken token)
        {
			ServiceMessage response = await DataContext.Request(msg, token);

			if (response is YPImageErrorResponseMessage)
				OnlineState = (response as YPImageErrorResponseMessage).ImageError;

			return response;
        }

		/// <summary>
		/// Sets the property on every child whose Name matches, and for a YPLevel child the
		/// property "color" becomes "componentcolor". A "visible" property, in any letter case, is
		/// also applied to children whose GroupName equals the component name. The result is true
		/// only when some child's Name matched, not for group matches alone.
		/// </summary>
		public override bool SetPropertyValue(string component, string property, string value)
		{
			bool found = false;
			for (int i = 0; i < ImageItems.Count; i++)
			{
				var item = ImageItems[i];
				if (item.Name.Equals(component))
				{
					if (item.Type.Equals("YPLevel") && property.Equals("color"))
						property = property.Replace("color", "componentcolor");
					item.SetProperty(property, value);
					found = true;
				}

				if (property.ToLower().Equals("visible") && !string.IsNullOrWhiteSpace(item.GroupName) && item.GroupName.Equals(component))
				{
					item.SetProperty(property, value);
				}
			}

			return found;
		}

		/// <summary>
		/// Returns the property of the first child with a matching Name, or null.
		/// </summary>
		public override object GetPropertyValue(string component, string property)
		{
			for (int i = 0; i < ImageItems.Count; i++)
			{
				if (ImageItems[i].Name.Equals(component))
					return ImageItems[i].GetPropertyValue(property);
			}

			return null;
		}

		/// <summary>
		/// Sets the value on every child with a matching Name, and falls back to the base only when
		/// none matches.
		/// </summary>
		public override void SetComponentValue(string component, int value)
		{
			bool found = false;
			for (int i = 0; i < ImageItems.Count; i++)
			{
				if (ImageItems[i].Name.Equals(component))
				{
					found = true;
					ImageItems[i].SetComponentValue(component, value);
				}
			}

			if (!found)
				base.SetComponentValue(component, value);
		}

		/// <summary>
		/// Asks the first child with a matching Name; when none matches, the base answers.
		/// </summary>
		public override double GetComponentValue(string targetName, IScriptComponent caller)
		{
			for (int i = 0; i < ImageItems.Count; i++)
			{
				if (ImageItems[i].Name.Equals(targetName))
					return ImageItems[i].GetComponentValue(targetName, caller);
			}

			return base.GetComponentValue(targetName, caller);
		}

		/// <summary>
		/// Returns true when any matching child reports a changed address; the base handles the
		/// call only when no child has that name.
		/// </summary>
		public override bool SetComponentAddress(string component, string address)
		{
			bool foundOnScreen = false;
			bool changed = false;
			for (int i = 0; i < ImageItems.Count; i++)
			{
				if (ImageItems[i].Name.Equals(component))
				{
					foundOnScreen = true;
					if (ImageItems[i].SetComponentAddress(component, address))
						changed = true;
				}
			}

			if (!foundOnScreen)
				return base.SetComponentAddress(component, address);

			return changed;
		}

		/// <summary>
		/// Signature of OnOnlineStateChanged, which receives the screen and its new status.
		/// </summary>
		public delegate void OnlineStateChanged(YPScreenViewModel sender, YPImageErrorResponseMessage.YPImageStatusType state);
	}
}
