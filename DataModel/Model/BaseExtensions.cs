/*
 * In-place copy helpers that overwrite the target's fields with the source's and return the
 * target, so a stored entity can be refreshed from an incoming one and the calls can be chained.
 * None of them copies ID. Fields not named in a method keep their old values. List properties are
 * assigned by reference, so afterwards target and source share the same list object.
 */
namespace DataModel.Model
{
    public static class BaseExtensions
    {
        public static Device Update(this Device a, Device b)
        {
            // The notification fields move over only when the source has notifications on. A
            // source with them off leaves the target's channel, token, date and enabled flag as
            // they were. Type is not copied either way.
            if (b.NotificationEnabled)
            {
                a.NotificationEnabled = b.NotificationEnabled;
                a.NotificationUri = b.NotificationUri;
                a.NotificationToken = b.NotificationToken;
                a.NotificationUpDate = b.NotificationUpDate;
            }
            a.Version = b.Version;
            a.Name = b.Name;
            a.Latitude = b.Latitude;
            a.Longitude = b.Longitude;
            return a;
        }

        public static Location Update(this Location a, Location b)
        {
            a.Number = b.Number;
            a.Name = b.Name;
            a.Address = b.Address;
            a.Latitude = b.Latitude;
            a.Longitude = b.Longitude;
            a.File = b.File;
            a.ConnectionName = b.ConnectionName;
            a.DeviceName = b.DeviceName;
            a.YPImageAvailable = b.YPImageAvailable;
            return a;
        }

        public static User Update(this User a, User b)
        {
            a.Name = b.Name;
            // Copies both the plain Password, which is not a data member, and its hash.
            a.Password = b.Password;
            a.PasswordHash = b.PasswordHash;
            a.Roles = b.Roles;
            a.Stations = b.Stations;
            a.UserID = b.UserID;
            return a;
        }

        public static Alarm Update(this Alarm a, Alarm b)
        {
            a.DescentID = b.DescentID;
            a.DescentType = b.DescentType;
            a.DescentName = b.DescentName;
            a.Type = b.Type;
            a.States = b.States;
            return a;
        }

        /// <summary>
        /// Parts is not copied, so the target keeps its own report parts.
        /// </summary>
        public static WorkOrderReport Update(this WorkOrderReport a, WorkOrderReport b)
        {
            a.Type = b.Type;
            a.Status = b.Status;
            a.ExecutionDate = b.ExecutionDate;
            a.User = b.User;
            a.Location = b.Location;
            a.Index = b.Index;
            a.Comments = b.Comments;
            a.LocationName = b.LocationName;
            a.LocationCity = b.LocationCity;
            a.WorkOrderID = b.WorkOrderID;
            return a;
        }

        public static ReportPoint Update(this ReportPoint a, ReportPoint b)
        {
            a.Condition = b.Condition;
            a.Index = b.Index;
            a.Value = b.Value;
            a.Name = b.Name;
            a.Type = b.Type;
            a.Unit = b.Unit;
            a.DecimalsLimit = b.DecimalsLimit;
            a.PointID = b.PointID;
            return a;
        }

        public static ReportPart Update(this ReportPart a, ReportPart b)
        {
            a.Index = b.Index;
            a.Name = b.Name;
            a.Points = b.Points;
            a.PartID = b.PartID;
            return a;
        }
    }
}
