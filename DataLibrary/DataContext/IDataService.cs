/*
 * Declares the data service contract: online-state flags, a location lookup by id, async fetches
 * of items, lists, locations, causes, the user and work orders, and request submission with or
 * without a cancellation token. It also declares hooks for start, new login and close. Each list
 * fetch takes a refresh flag that defaults to false.
 */
using DataLibrary.Common;
using DataLibrary.Notifications;
using DataLibrary.Security;
using DataModel;
using DataModel.Common;
using DataModel.Data;
using DataModel.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DataLibrary.DataContext
{
    public interface IDataService
    {
        bool IsOnline { get; }

        bool CanOnline { get; }

        /// <summary>
        /// The only lookup here that returns synchronously.
        /// </summary>
        Location GetLocation(Guid id);

        Task<T> GetItem<T>(Guid id);

        Task<List<T>> GetList<T>(bool refresh = false);

        Task<List<Location>> GetLocations(bool refresh = false);

        Task<List<string>> GetCauses(bool refresh = false);

        Task<User> GetUserIdentity(bool refresh = false);

        void ResetUserIdentity();

        Task<List<WorkOrderReport>> GetWorkOrders(bool refresh = false);

        void AddRequest(ServiceMessage request);

        Task<ServiceMessage> Request(ServiceRequest request);

        Task<ServiceMessage> Request(ServiceRequest request, CancellationToken token);

        Task SaveDataOnClose();

        Task LoadDataOnNewLogin();

        void RequestUpdatesAfterLogin();

        void LoadDataOnStart();
    }
}
