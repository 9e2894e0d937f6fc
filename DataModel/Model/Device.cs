/*
 * A client device's identity, position, version and push-notification registration, serializable
 * as a data contract. The notification setters stamp the update time and switch notifications on.
 * Copy produces a detached duplicate, and GetDeviceType maps a platform string onto the enum.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class Device : Base
    {
        [DataMember]
        public bool NotificationEnabled { get; set; }

        [DataMember]
        public Uri NotificationUri { get; set; }

        [DataMember]
        public string NotificationToken { get; set; }

        [DataMember]
        public DateTime NotificationUpDate { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DeviceType Type { get; set; }

        public Device()
            : base()
        {
        }

        /// <summary>
        /// Shallow copy that includes ID and Type. NotificationUri refers to the same Uri instance
        /// as in the source.
        /// </summary>
        public static Device Copy(Device device)
        {
            return new Device() { 
                ID=device.ID,
                Name = device.Name,
                NotificationEnabled = device.NotificationEnabled,
                NotificationUri = device.NotificationUri,
                NotificationToken = device.NotificationToken,
                NotificationUpDate = device.NotificationUpDate,
                Latitude = device.Latitude,
                Longitude = device.Longitude,
                Version = device.Version,
                Type=device.Type
            };
        }

        /// <summary>
        /// Registering a channel or a token always enables notifications and records local time in
        /// NotificationUpDate. Neither setter clears the other value.
        /// </summary>
        public void SetNotificationChannel(Uri uri)
        {
            NotificationUri = uri;
            NotificationUpDate = DateTime.Now;
            NotificationEnabled = true;
        }

        public void SetNotificationToken(string token)
        {
            NotificationToken = token;
            NotificationUpDate = DateTime.Now;
            NotificationEnabled = true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including null, falls to
        /// WindowsPhone, so "ios" yields WindowsPhone. WindowsPC is never produced here.
        /// </summary>
        public static DeviceType GetDeviceType(string type)
        {
            switch (type)
            {
                case "Android":
                    return DeviceType.Android;
                case "IOS":
                    return DeviceType.iOS;
                case "Windows":
                    return DeviceType.WindowsTablet;
                default:
                    return DeviceType.WindowsPhone;
            }
        }

        [DataContract]
        public enum DeviceType
        {
            [EnumMember]
            WindowsPhone,
            [EnumMember]
            WindowsPC,
            [EnumMember]
            WindowsTablet,
            [EnumMember]
            Android,
            [EnumMember]
            iOS
        }
    }
}
