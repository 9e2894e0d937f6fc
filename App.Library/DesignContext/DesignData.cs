/*
 * Supplies an in-memory IDataService built from generated locations and alarms, plus static
 * generators that view models call in design mode to fill themselves. The constructor builds ten
 * locations first and then ten alarms, each pointing at the ID of a randomly picked location, so
 * the station list must exist before any alarm is made. GetLocations and GetLocationAlarms return
 * these same list instances inside completed tasks, so every caller shares them. SaveDataOnClose,
 * LoadDataOnResume and LoadDataOnNewLogin return already-finished tasks without doing any work.
 */
using DataLibrary.DataContext;
using DataModel.Data;
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App.DesignContext {
    public class DesignData : IDataService {
        /// <summary>
        /// Ten generated locations, filled in the constructor and returned unchanged by
        /// GetLocations.
        /// </summary>
        private List<Location> Stations;
        /// <summary>
        /// Ten generated alarms, each referring to one entry of Stations by its ID.
        /// </summary>
        private List<Alarm> Messages;
        /// <summary>
        /// Name and number come from i, so i = 3 gives "Designstation 3" and Number 4.
        /// Random.Next(1, 9) yields 1 through 8, so Latitude falls between 6.14 and 6.21 and
        /// Longitude between 53.11 and 53.18. A new Random is created for each coordinate.
        /// </summary>
        public static Location GenerateLocation(int i = 0) {
            return new Location {
                DeviceName = "CARS unit 7",
                ConnectionName = "Postduif karel",
                Name = "Designstation " + i,
                Number = 1 + i,
                Latitude = 6.13 + (double)new Random().Next(1, 9) / 100,
                Longitude = 53.1 + (double)new Random().Next(1, 9) / 100
            };
        }
        /// <summary>
        /// Builds an alarm linked to descentId that holds one New state, stamped with the current
        /// time and with text numbered by i. DescentType holds the full type name of Location.
        /// </summary>
        public static Alarm GenerateAlarm(Guid descentId, int i = 0) {
            var state = new AlarmState {
                Text = "Designmessage " + i,
                Time = DateTime.Now,
                Type = AlarmState.AlarmStateType.New
            };
            var alarm = new Alarm {
                DescentType = (typeof(Location)).ToString(),
                DescentName = "Designtextforstation",
                DescentID = descentId
            };
            // Relies on Alarm creating its own States collection, because the state is added after
            // the object is constructed.
            alarm.States.Add(state);
            return alarm;
        }

        public DesignData() {
            Stations = new List<Location>();
            for (int i = 0; i < 10; i++) {
                Stations.Add(GenerateLocation(i));
            }
            // Alarms are built only after Stations is filled, because each one takes the ID of a
            // randomly chosen station.
            Messages = new List<Alarm>();
            for (int i = 0; i < 10; i++) {
                Messages.Add(GenerateAlarm(Stations[new Random().Next(9)].ID, i));
            }
        }

        public Task<ServiceMessage> TryGetLocationScreen(Location location, string screenName) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the same list instance on every call, and refresh has no effect.
        /// </summary>
        public Task<List<Location>> GetLocations(bool refresh = false) {
            return Task.FromResult(Stations);
        }
        public Task<List<Alarm>> GetNewAlarms(bool refresh = false) {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns every generated alarm whatever its location, and refresh has no effect.
        /// </summary>
        public Task<List<Alarm>> GetLocationAlarms(bool refresh = false) {
            return Task.FromResult(Messages);
        }
        public Task<List<WorkOrderReport>> GetWorkOrders(bool refresh = false) {
            return null;
        }

        public Task<List<ReportPart>> GetReportParts(System.Guid WorkOrderID)
        {
            return null;
        }

        /// <summary>
        /// Builds a Standard work-order report dated today with fixed texts.
        /// </summary>
        public static WorkOrderReport GenerateWorkorder(Guid descendId, int i = 0)
        {
            return new WorkOrderReport
            {
                LocationName = "Locatienaampje",
                Comments = "Commentsblablabla",
                ExecutionDate = DateTime.Today,
                Type = WorkOrderReport.ReportType.Standard
            };
        }
        /// <summary>
        /// Builds a part holding a value point followed by a condition point, named from i. For
        /// example, i = 2 gives "Reportpart2" and the unit "u2" on the value point.
        /// </summary>
        public static ReportPart GeneratePart(Guid descendId,int i = 0)
        {
            var point_1 = new ReportPoint{
                Type = ReportPoint.ReportPointType.Value,
                Name = "Workorder1",
                Value = 22,
                Unit = "u" + i.ToString()
            };

            var point_0 = new ReportPoint
            {
                Type = ReportPoint.ReportPointType.Condition,
                Name = "Workorder0",
                Condition = ReportPoint.ReportConditionType.Normal
            };

            try
            {
                var reportPart = new ReportPart();
                reportPart.Points.Add(point_1);
                reportPart.Points.Add(point_0);
                reportPart.Name = "Reportpart" + i.ToString();
                return reportPart;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new list of three fixed causes on each call, so a change made by one caller
        /// never reaches another.
        /// </summary>
        public Task<List<string>> GetCauses(bool refresh = false) {
            List<string> list = new List<string>();
            list.Add("Designtime cause 1");
            list.Add("Designtime cause 2");
            list.Add("Designtime cause three");
            return Task.FromResult(list);
        }

        /// <summary>
        /// A ServiceRequestPartAlarms request gets an empty alarm list wrapped in a
        /// ServiceListResponseMessage.
        /// </summary>
        public Task<ServiceMessage> Request(ServiceRequest request) {
            if (request is ServiceRequestPartAlarms)
                return Task.FromResult<ServiceMessage>(new ServiceListResponseMessage<Alarm> { List = new List<Alarm>() });
            throw new NotImplementedException();
        }


        /// <summary>
        /// Finishes at once, and nothing is written anywhere.
        /// </summary>
        public Task SaveDataOnClose() {
            return Task.Delay(0);
        }
        public Task LoadDataOnResume() {
            return Task.Delay(0);
        }
        public Task LoadDataOnNewLogin() {
            return Task.Delay(0);
        }
        public void RequestDataOnLogin() {
        }
        public void LoadDataOnAppStart() {
        }
        public Task<bool> DoLocationReset(int location) {

            throw new NotImplementedException();

        }

        public Task<DataModel.Model.User> GetUserIdentity(bool refresh = false) {
            throw new NotImplementedException();
        }

        public Task<T> GetItem<T>(Guid id) {
            throw new NotImplementedException();
        }

        public Task<List<T>> GetList<T>(bool refresh = false) {
            throw new NotImplementedException();
        }

        public bool IsOnline {
            get { throw new NotImplementedException(); }
        }

        public bool CanOnline {
            get { throw new NotImplementedException(); }
        }
        public void RequestUpdatesAfterLogin() {
            throw new NotImplementedException();
        }

        public void LoadDataOnStart() {
            throw new NotImplementedException();
        }

        public void ResetUserIdentity() {
            throw new NotImplementedException();
        }

        public Location GetLocation(Guid id) {
            throw new NotImplementedException();
        }

        public Task<ServiceMessage> Request(ServiceRequest request, System.Threading.CancellationToken token) {
            throw new NotImplementedException();
        }

        public void AddRequest(ServiceMessage request) {
        }
    }
}
