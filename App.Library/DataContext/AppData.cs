/*
 * Caches locations, alarm causes and work orders for the client behind IDataService. Each list is
 * fetched from the server through Request on first use or on refresh, and later calls return the
 * cache. Pushed service update messages from the web client are merged into the cached lists and
 * then re-broadcast on the MVVM Light messenger. Login results set the online flag, and
 * ServiceEvent messages are forwarded to the web client's outgoing queue. Location fetches are
 * serialised by a ManualResetEvent, so concurrent callers wait for a fetch that is already running
 * instead of starting another.
 */
using App.Common;
using App.Messages;
using App.ViewModel;
using DataLibrary.DataContext;
using DataLibrary.WebClient;
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SelreRex.YPClient;

namespace App.DataContext
{
    [DataContract]
    public class AppData : IDataService
    {
        public static TimeSpan HeavyCancelAfterSpan = new TimeSpan(0, 0, 60);//medium operations
        /// <summary>
        /// Used by the token-less Request overload: a server reply slower than 30 seconds is
        /// reported as a ServiceCancelledResponse.
        /// </summary>
        public static TimeSpan DefaultCancelAfterSpan = new TimeSpan(0, 0, 30);//fast operations
        public static TimeSpan DefaultErrorMessageSpan = new TimeSpan(0, 0, 5);

        #region Main Properties
        /// <summary>
        /// Each flag is set once its list has been requested; while it is false, the matching Get
        /// method asks the server instead of returning the cache.
        /// </summary>
        [DataMember]
        bool LocationListLoaded, CauseListLoaded, WorkorderListLoaded;

        [DataMember]
        public List<Location> LocationList { get; set; }
        [DataMember]
        public List<string> Causes { get; set; }
        [DataMember]
        public List<WorkOrderReport> WorkorderList { get; set; }

        /// <summary>
        /// Cached by GetUserIdentity and cleared by ResetUserIdentity.
        /// </summary>
        User User { get; set; }
        List<ServiceMessage> MessageCache { get; set; }
        WebContext WebClient;
        NotificationWrapper Notifications;
        #endregion

        #region Constructor/client setup
        /// <summary>
        /// The chained parameterless constructor runs first, so the lists and messenger
        /// registrations exist before the service message handler is attached.
        /// </summary>
        [GalaSoft.MvvmLight.Ioc.PreferredConstructor]
        public AppData(WebContext client, NotificationWrapper notifications) : this()  
        {
            WebClient = client;
            Notifications = notifications;
            WebClient.OnServiceMessageReceived += WebClient_OnServiceMessageReceived;
        }
        /// <summary>
        /// Starts signalled, so the first GetLocations caller passes straight through; it is reset
        /// only while a location fetch is running.
        /// </summary>
        ManualResetEvent GetLocationHandle = new ManualResetEvent(true);
        public AppData() // For deserialization
        {
            LocationList = new List<Location>();
            Causes = new List<string>();
            WorkorderList = new List<WorkOrderReport>();
            LocationListLoaded = CauseListLoaded = WorkorderListLoaded = false;


            // Login results and ServiceEvent messages reach this instance through the default
            // messenger, not through direct calls.
            Messenger.Default.Register<LoginResultMessage>(this, OnLoginResultMessage);
            Messenger.Default.Register<ServiceEvent>(this, AddRequest);
        }

        private void OnLoginResultMessage(LoginResultMessage obj)
        {
            _IsOnline = obj.Succeeded;
        }

        bool _IsOnline = false;
        public bool IsOnline { get { return _IsOnline; } }
        public bool CanOnline { get { return true;  } }
        #endregion

        #region IDataService Requirements
        /// <summary>
        /// DB FETCH ADAPTERS! BREAK ABSTRACTION! These methods fetch data from the server
        /// </summary>

        public async Task<T> GetItem<T>(Guid id)
        {
            object result = null;
            // Dispatches on T: locations and work orders are loaded (from cache unless not yet
            // loaded) and then searched by ID; any other T leaves result null.
            if (typeof(T).Equals(typeof(Location)))
            {
                List<Location> locations = await GetLocations();
                result = locations.FirstOrDefault(x => x.ID == id);
            }
            else if (typeof(T).Equals(typeof(WorkOrderReport)))
            {
                List<WorkOrderReport> reports = await GetWorkOrders();
                result = reports.FirstOrDefault(x => x.ID == id);
            }

            return await Task.FromResult((T)result);
        }

        /// <summary>
        /// Reads only the cache and never fetches, so it returns null before locations have been
        /// loaded or when the ID is absent.
        /// </summary>
        public Location GetLocation(Guid id)
        {
            return LocationList.FirstOrDefault(x => x.ID == id);
        }

        public Task<List<T>> GetList<T>(bool refresh = false)
        {
            throw new NotImplementedException("GetList in AppData");
        }

        private void WebClient_OnServiceMessageReceived(ServiceMessage message)
        {
            // Alarm updates are only re-broadcast, while location and work-order updates are
            // applied to the cache before being sent, so receivers that read the cache see the new
            // state.
            if (message is ServiceUpdateMessage<Alarm>)
            {
                Messenger.Default.Send(message as ServiceUpdateMessage<Alarm>);
            }
            else if (message is ServiceUpdateMessage<Location>)
            {
                var response = message as ServiceUpdateMessage<Location>;
                if (LocationList != null)
                {
                    LocationList.AddOrUpdate(response.UpdatedItems, (existing, updated) => existing.Update(updated));
                    LocationList.RemoveMany(response.RemovedItems);
                }
                Messenger.Default.Send(response);
            }
            else if (message is ServiceUpdateMessage<WorkOrderReport>)
            {
                var response = message as ServiceUpdateMessage<WorkOrderReport>;
                
                if (WorkorderList != null)
                {
                    WorkorderList.AddOrUpdate(response.UpdatedItems, (existing, updated) => existing.Update(updated));
                    WorkorderList.RemoveMany(response.RemovedItems);
                }
                Messenger.Default.Send(response);
            }
            else if (message is ServiceDataUpdateMessage<YPAddressValue>)
            {
                var response = message as ServiceDataUpdateMessage<YPAddressValue>;
                // Sent with the RequestID as token, so only the recipient registered with that
                // token receives the value.
                Messenger.Default.Send(response, response.RequestID);
            }
            else if (message is ServiceDataErrorMessage) //This needs to be sent to a specific time series view model
            {
                var response = message as ServiceDataErrorMessage;
                Messenger.Default.Send(response, response.RequestID);
            }
        }

        async Task<List<Location>> RequestLocations()
        {
            var response = await Request(new ServiceRequestLocations());
            if (response is ServiceListResponseMessage<Location>)
                return (response as ServiceListResponseMessage<Location>).List;
            // A reply that is not a location list, such as a timeout response, yields null, which
            // GetLocations treats as "keep the current list".
            return null;
        }

        async Task<List<WorkOrderReport>> RequestWorkOrders()
        {
            var response = await Request(new ServiceRequestWorkOrders());
            if (response is ServiceListResponseMessage<WorkOrderReport>)
                return (response as ServiceListResponseMessage<WorkOrderReport>).List;
            return null;
        }

        async Task<List<string>> RequestCauses()
        {
            var response = await Request(new ServiceRequestAlarmCauses());
            if (response is ServiceListResponseMessage<string>)
                return (response as ServiceListResponseMessage<string>).List;
            // An empty list rather than null, so GetCauses can pass the result straight to
            // AddOrUpdate.
            return new List<string>();
        }

        /// <summary>
        /// Requests by themselves
        /// </summary>
        public async Task<User> GetUserIdentity(bool refresh = false)
        {
            // Fetches only when asked to refresh or when no user is cached; a reply of another
            // type leaves User as it was, possibly null.
            if (refresh || User == null)
            {
                var response = await Request(new ServiceRequestUserInfo());

                if (response is ServiceItemResponseMessage<User>)
                {
                    User = (response as ServiceItemResponseMessage<User>).Item;
                }
            }
            return User;
        }

        public void ResetUserIdentity()
        {
            // Clears locations and their flag so the next GetLocations refetches for the new user;
            // causes and work orders are kept.
            User = null;
            LocationList.Clear();
            LocationListLoaded = false;
        }

        public Task<List<Location>> GetLocations(bool refresh = false)
        {
            // Runs on the thread pool because WaitOne blocks, which keeps the caller's thread
            // free.
            return Task.Run(async () =>
            {
                if (!LocationListLoaded)
                {
                    // Blocks while another caller's fetch is running; the condition is rechecked
                    // afterwards, so a fetch the waiter saw finish is not repeated.
                    GetLocationHandle.WaitOne();
                }

                if (refresh || !LocationListLoaded)
                {
                    GetLocationHandle.Reset();
                    try
                    {
                        var newList = await RequestLocations();
                        if (newList != null)
                            LocationList.Replace(newList);
                        // Set even when the request returned null, so later calls without refresh
                        // return the current list instead of retrying.
                        LocationListLoaded = true;
                    }
                    finally
                    {
                        // In finally so waiting callers are released even when the request throws.
                        GetLocationHandle.Set();
                    }
                }
                // Returns a copy, so callers can enumerate it while update messages change the
                // cached list.
                return LocationList.ToList();
            });
        }

        public async Task<List<WorkOrderReport>> GetWorkOrders(bool refresh = false)
        {
            if (refresh || !WorkorderListLoaded)
            {
                // Set before the await, so a second call arriving during the fetch returns the
                // current list instead of issuing another request.
                WorkorderListLoaded = true;
                var newList = await RequestWorkOrders();
                if (newList != null)
                    WorkorderList.Replace(newList);
            }
            // Unlike GetLocations, this returns the cached list itself rather than a copy.
            return WorkorderList;
        }

        public async Task<List<string>> GetCauses(bool refresh = false)
        {
            if (refresh || !CauseListLoaded)
            {
                CauseListLoaded = true;
                var newList = await RequestCauses();
                // The fetched causes go through AddOrUpdate rather than Replace, so entries
                // already in Causes are not cleared first.
                Causes.AddOrUpdate(newList);
            }
            return Causes;
        }

        public void AddRequest(ServiceMessage message)
        {
            // Queues the message on the web client without waiting for any reply.
            WebClient.AddMessage(message);
        }

        public Task<ServiceMessage> Request(ServiceRequest request)
        {
            var cts = new CancellationTokenSource(); //Create the cts on the thread that is running the async method
            cts.CancelAfter(DefaultCancelAfterSpan);
            return Request(request, cts.Token);
        }

        public async Task<ServiceMessage> Request(ServiceRequest request, CancellationToken token)
        {
            var reply = WebClient.RequestAsync(request);
            // WhenAny does not throw when the delay is cancelled; it just finishes as soon as
            // either the reply arrives or the token fires.
            await Task.WhenAny(reply, Task.Delay(Timeout.Infinite, token));
            // A completed reply is awaited so its result or its exception comes through; otherwise
            // the caller gets a cancelled response while the reply keeps running in the
            // background.
            return reply.IsCompleted ? await reply : new ServiceCancelledResponse(request);
        }

        public Task LoadDataUpdates()
        {
            return Task.Run(async () =>
            {
                // Loads locations and causes concurrently without refresh, so lists already loaded
                // are not fetched again; work orders are not included.
                await Task.WhenAll(new List<Task> {
                    GetLocations(),
                    GetCauses()
                });
            });
        }

        public Task LoadDataOnNewLogin()
        {
            return LoadDataUpdates();
        }

        public async void RequestUpdatesAfterLogin()
        {
            await LoadDataUpdates();
        }

        public void LoadDataOnStart()
        {
            
        }

        public Task SaveDataOnClose()
        {
            // Returns an already completed task.
            return Task.Delay(0);
        }
        #endregion
    }
}
