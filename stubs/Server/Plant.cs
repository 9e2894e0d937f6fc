// Plain stand-in for the SCADA server (not the real one): the plant read from plant.json and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DataModel.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// The plant: users (with password), locations, causes, work orders, alarms, screens and the current value of each address.
    /// Not thread-safe: ScadaServer locks around it.
    /// </summary>
    public class Plant
    {
        public List<User> Users { get; } = new List<User>();
        public List<Location> Locations { get; } = new List<Location>();
        public List<string> Causes { get; } = new List<string>();
        public List<WorkOrderReport> WorkOrders { get; } = new List<WorkOrderReport>();
        public List<Alarm> Alarms { get; } = new List<Alarm>();
        /// <summary>Screens by location id, then by screen name (case-insensitive); "MainScreen" is the one a location opens with.</summary>
        public Dictionary<Guid, Dictionary<string, YPStationScreen>> Screens { get; } = new Dictionary<Guid, Dictionary<string, YPStationScreen>>();
        /// <summary>Current value of each address, by address key (see <see cref="Key"/>).</summary>
        public Dictionary<string, YPAddressValue> Values { get; } = new Dictionary<string, YPAddressValue>();

        #region Loading
        public static Plant Load(string path)
        {
            var file = JsonConvert.DeserializeObject<PlantFile>(File.ReadAllText(path));
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            var plant = new Plant();
            plant.Causes.AddRange(file.Causes);
            foreach (var l in file.Locations)
                plant.Locations.Add(new Location
                {
                    ID = IdOf("location", l.Number), Number = l.Number, Name = l.Name ?? "", Address = l.Address ?? "", DeviceName = l.Device ?? "",
                    ConnectionName = l.Connection ?? "", File = l.File ?? "", Latitude = l.Lat, Longitude = l.Lon, AccesCode = ""
                });
            foreach (var u in file.Users)
                plant.Users.Add(new User
                {
                    ID = IdOf("user", u.Name), Name = u.Name, Password = u.Password, UserID = u.UserId, PasswordHash = (u.Password ?? "").GetHashCode(),
                    Roles = u.Roles.ToList(), Stations = u.Stations.Select(n => plant.Location(n).ID).ToList()
                });
            foreach (var w in file.WorkOrders)
            {
                var location = plant.Location(w.Location);
                plant.WorkOrders.Add(new WorkOrderReport
                {
                    ID = IdOf("workorder", w.Id), WorkOrderID = w.Id, Index = w.Id, Location = location.ID, LocationName = location.Name,
                    LocationCity = file.Locations.First(l => l.Number == w.Location).City ?? "", User = plant.UserID(w.User),
                    Type = Names.Enum<WorkOrderReport.ReportType>(w.Type), Status = Names.Enum<WorkOrderReport.ReportStatusType>(w.Status),
                    ExecutionDate = DateTime.Today.AddDays(w.InDays), Comments = w.Comments ?? ""
                });
            }
            var now = DateTime.Now;
            for (int i = 0; i < file.Alarms.Count; i++)
            {
                var a = file.Alarms[i];
                var alarm = plant.NewAlarm(plant.Location(a.Location), a.Text, Names.Enum<Alarm.AlarmType>(a.Type), now.AddMinutes(-a.States[0].Ago));
                alarm.ID = IdOf("alarm", i);
                alarm.States[0].Type = Names.Enum<AlarmState.AlarmStateType>(a.States[0].State);
                foreach (var s in a.States.Skip(1))
                    alarm.States.Add(new AlarmState { Type = Names.Enum<AlarmState.AlarmStateType>(s.State), Text = s.Text ?? "", Time = now.AddMinutes(-s.Ago), User = plant.UserID(s.User) });
                plant.Alarms.Add(alarm);
            }
            foreach (var v in file.Values)
                plant.SetValue(v.Key, v.Value, now);
            foreach (var s in file.Screens)
                plant.AddScreen(s, file.Defaults, folder);
            foreach (var location in plant.Locations)
                location.YPImageAvailable = plant.Screens.ContainsKey(location.ID);
            return plant;
        }

        void AddScreen(PlantFile.ScreenEntry s, Dictionary<string, JToken> defaults, string folder)
        {
            var location = Location(s.Location);
            var key = $"{s.Location}/{s.Name}";
            var screen = new YPStationScreen(s.Name) { ID = IdOf("screen", key), Index = 0 };
            screen.AddProperty("Name", s.Name);
            screen.AddProperty("Caption", s.Caption ?? s.Name);
            screen.AddProperty("Width", s.Size[0]);
            screen.AddProperty("Height", s.Size[1]);
            screen.AddProperty("Color", s.Color ?? "#FFFFFFFF");
            foreach (var c in s.Components)
            {
                var component = new YPStationComponent(c.Type, screen.ComponentList.Count + 1) { ID = IdOf("component", $"{key}/{c.Name}") };
                var properties = new Dictionary<string, string> { ["Name"] = c.Name };
                foreach (var p in defaults.Concat(c.Props))
                    properties[p.Key] = Text(p.Value);
                if (c.At != null)
                {
                    properties["Left"] = $"{c.At[0]}"; properties["Top"] = $"{c.At[1]}"; properties["Width"] = $"{c.At[2]}"; properties["Height"] = $"{c.At[3]}";
                }
                component.Properties = properties;
                if (c.Address != null)
                    component.BaseAddress = Address(Key(c.Address));
                foreach (var r in c.Refs)
                {
                    YPReference reference;
                    if (r.Text != null)
                        reference = new YPTextReference { Text = r.Text };
                    else if (r.Color != null)
                        reference = new YPColorReference { Color = r.Color };
                    else
                    {
                        var data = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, r.Image)));
                        var image = screen.GetOrAddImage(new YPImageValue { ID = IdOf("image", r.Image), Data = data, Index = screen.ImageList.Count });
                        reference = new YPImageReference { ImageID = image.ID };
                    }
                    reference.ID = IdOf("reference", $"{key}/{c.Name}/{component.References.Count}");
                    reference.Bit = r.Bit;
                    reference.IsDefault = r.Default;
                    component.AddReference(reference);
                }
                if (component.BaseAddress != null && !Values.ContainsKey(component.BaseAddress.Address))
                    SetValue(component.BaseAddress.Address, 0, DateTime.Now);
                screen.AddComponent(component);
            }
            if (!Screens.TryGetValue(location.ID, out var screens))
                Screens[location.ID] = screens = new Dictionary<string, YPStationScreen>(StringComparer.OrdinalIgnoreCase);
            screens[s.Name] = screen;
        }

        static string Text(JToken value)
        {
            return value.Type == JTokenType.Boolean ? ((bool)value ? "1" : "0") : (string)value;
        }
        #endregion

        #region Look-ups
        public Location Location(int number)
        {
            return Locations.FirstOrDefault(l => l.Number == number) ?? throw new ArgumentException($"no location {number}");
        }

        public Location Location(Guid id)
        {
            return Locations.FirstOrDefault(l => l.ID == id);
        }

        Guid UserID(string name)
        {
            return name == null ? Guid.Empty : Users.First(u => u.Name == name).ID;
        }

        public YPStationScreen Screen(Guid location, string name)
        {
            return Screens.TryGetValue(location, out var screens) && screens.TryGetValue(string.IsNullOrWhiteSpace(name) ? "MainScreen" : name, out var screen) ? screen : null;
        }

        /// <summary>The alarms of the user's stations, newest first.</summary>
        public IEnumerable<Alarm> AlarmsOf(User user)
        {
            return Alarms.Where(a => user.Stations.Contains(a.DescentID)).OrderByDescending(a => a.Root.Time).ThenBy(a => a.ID);
        }

        /// <summary>Whether <paramref name="a"/> comes after <paramref name="b"/> in the newest-first order.</summary>
        public static bool After(Alarm a, Alarm b)
        {
            return a.Root.Time < b.Root.Time || (a.Root.Time == b.Root.Time && a.ID.CompareTo(b.ID) > 0);
        }
        #endregion

        #region Changes
        public Alarm NewAlarm(Location location, string text, Alarm.AlarmType type, DateTime time)
        {
            var alarm = new Alarm { DescentID = location.ID, DescentName = location.Name, DescentType = typeof(Location).ToString(), Type = type };
            alarm.States.Add(new AlarmState { Type = Names.Enum<AlarmState.AlarmStateType>("Triggered"), Text = text ?? "", Time = time });
            return alarm;
        }

        /// <summary>"10000101" stays; 6 characters get the length "01"; upper case. Throws on an address that is not hex.</summary>
        public static string Key(string address)
        {
            var key = (address ?? "").Trim().ToUpperInvariant();
            if (key.Length == 6)
                key += "01";
            if (key.Length < 3 || !key.All(Uri.IsHexDigit))
                throw new ArgumentException($"bad address '{address}'");
            return key;
        }

        static YPAddress Address(string key)
        {
            var address = new YPAddress(key, 3, false);
            if (address.Length > 1)
                address.Format = 5;
            return address;
        }

        /// <summary>The stored value of an address (created with 0 when new).</summary>
        public YPAddressValue Value(string key)
        {
            if (!Values.TryGetValue(key, out var value))
                Values[key] = value = new YPAddressValue(Address(key)) { Values = new List<int> { 0 }, Time = DateTime.Now };
            return value;
        }

        /// <summary>Stores a number: one 16-bit word, or high word then low word for an address of length 2 and more.</summary>
        public YPAddressValue SetValue(string key, long number, DateTime time)
        {
            var value = Value(key);
            value.Values = value.Address.Length > 1 ? new List<int> { (int)((number >> 16) & 0xFFFF), (int)(number & 0xFFFF) } : new List<int> { (int)(number & 0xFFFF) };
            value.Time = time;
            return value;
        }

        /// <summary>The number that SetValue stored.</summary>
        public static long Number(YPAddressValue value)
        {
            return value.Values.Count > 1 ? ((long)value.Values[0] << 16) + value.Values[1] : value.Values.Count == 1 ? value.Values[0] : 0;
        }
        #endregion

        /// <summary>Deterministic ids, so a restart gives the same ids.</summary>
        public static Guid IdOf(string kind, object key)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{kind}:{key}")));
        }
    }

    /// <summary>Enum members by name, with the other names that the parts use for the same alarm state.</summary>
    public static class Names
    {
        static readonly string[][] Synonyms =
        {
            new[] { "Triggered", "Active", "ACTIEF", "New", "In" },
            new[] { "Acknowledged", "BEVESTIGD" },
            new[] { "Confirmed", "Solved", "OPGEHEVEN" },
            new[] { "Assigned", "GEACCEPTEERD" },
        };

        public static T Enum<T>(string name) where T : struct, System.Enum
        {
            if (System.Enum.TryParse(name, true, out T value))
                return value;
            foreach (var group in Synonyms.Where(g => g.Contains(name, StringComparer.OrdinalIgnoreCase)))
                foreach (var other in group)
                    if (System.Enum.TryParse(other, true, out value))
                        return value;
            return System.Enum.TryParse("Unknown", out value) ? value : default;
        }
    }

    /// <summary>plant.json as written.</summary>
    public class PlantFile
    {
        public List<UserEntry> Users = new List<UserEntry>();
        public List<LocationEntry> Locations = new List<LocationEntry>();
        public List<string> Causes = new List<string>();
        public List<WorkOrderEntry> WorkOrders = new List<WorkOrderEntry>();
        public List<AlarmEntry> Alarms = new List<AlarmEntry>();
        public Dictionary<string, long> Values = new Dictionary<string, long>();
        public Dictionary<string, JToken> Defaults = new Dictionary<string, JToken>();
        public List<ScreenEntry> Screens = new List<ScreenEntry>();

        public class UserEntry { public string Name, Password; public int UserId; public List<string> Roles = new List<string>(); public List<int> Stations = new List<int>(); }
        public class LocationEntry { public int Number; public string Name, Address, City, Device, Connection, File; public double Lat, Lon; }
        public class WorkOrderEntry { public int Id, Location, InDays; public string User, Type, Status, Comments; }
        public class AlarmEntry { public int Location; public string Text, Type = "Alarm"; public List<StateEntry> States = new List<StateEntry>(); }
        public class StateEntry { public string State, Text, User; public double Ago; }
        public class ScreenEntry { public int Location; public string Name, Caption, Color; public int[] Size; public List<ComponentEntry> Components = new List<ComponentEntry>(); }
        public class ComponentEntry { public string Type, Name, Address; public int[] At; public Dictionary<string, JToken> Props = new Dictionary<string, JToken>(); public List<RefEntry> Refs = new List<RefEntry>(); }
        public class RefEntry { public int Bit; public bool Default; public string Text, Image, Color; }
    }
}
