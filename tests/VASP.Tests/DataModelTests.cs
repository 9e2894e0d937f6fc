/*
 * Unit tests of the data model that run without the device shell: how WebMessage reads its message
 * type from JSON, how YPAddressValue encodes values in its registers, how the Router delivers
 * messages, how the version check for WNS compares versions, Message equality, and what Device
 * Copy and Update keep.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DataModel.Common.Exceptions;
using DataModel.Data;
using DataModel.Messaging;
using DataModel.Model;
using DataModel.Routing;
using Newtonsoft.Json;
using Xunit;

namespace VASP.Tests
{
    public class DataModelTests
    {
        [Fact]
        public void ServiceMessageTakesItsTypeFromServiceTypeAndRefusesAnUnknownOne()
        {
            var request = new ServiceRequestLocations();
            // The serialized JSON names the message's type,
            // "DataModel.Data.ServiceRequestLocations", and reading it back creates that type.
            var json = JsonConvert.SerializeObject(new WebMessage { Message = request, ID = request.ID });

            var read = JsonConvert.DeserializeObject<WebMessage>(json);

            Assert.IsType<ServiceRequestLocations>(read.Message);
            Assert.Equal(request.ID, read.Message.ID);
            // Replacing that type name with an unknown one makes reading throw
            // UnknownServiceMessageException.
            var unknown = json.Replace("DataModel.Data.ServiceRequestLocations", "DataModel.Data.NoSuchRequest");
            Assert.Throws<UnknownServiceMessageException>(() => JsonConvert.DeserializeObject<WebMessage>(unknown));
        }

        [Theory]
        [InlineData("40001001", 1, false, 200)]
        [InlineData("40001001", 2, false, -2)]
        [InlineData("40001001", 3, false, 65534)]
        [InlineData("40001001", 3, true, 0x1234)]
        [InlineData("40001002", 4, false, -100000)]
        [InlineData("40001002", 5, false, 0x00010002)]
        [InlineData("40001002", 5, true, 0x00010002)]
        public void AddressValueReadsEachFormatItWrites(string address, int format, bool swap, long value)
        {
            // Formats above 3 use two registers and formats 1 to 3 use one; for example format 5
            // with 0x00010002 gets a two-entry list, all zeros before SetValue writes it.
            var length = format > 3 ? 2 : 1;
            var stored = new YPAddressValue(new YPAddress(address, format, swap)) { Values = new List<int>(new int[length]) };

            stored.SetValue(value);

            // Reading with the same format and swap flag must give back the written value,
            // including negative ones such as -2 in format 2 and -100000 in format 4.
            Assert.Equal(value, stored.GetValue(format, swap));
        }

        private class Listener : Worker<WorkerMessage>
        {
            /// <summary>
            /// Received is written by HandleMessage and read by the test, so both use it under a
            /// lock.
            /// </summary>
            public readonly List<WorkerMessage> Received = new List<WorkerMessage>();

            public Listener(Router<WorkerMessage> router) : base(router)
            {
            }

            protected override Task HandleMessage(WorkerMessage message)
            {
                lock (Received) Received.Add(message);
                return Task.CompletedTask;
            }

            protected override void Close()
            {
            }
        }

        [Fact]
        public void RouterDeliversToTheWorkerOfTheTypeAndIdOnly()
        {
            var router = new Router<WorkerMessage>();
            var target = new Listener(router);
            var other = new Listener(router);
            var otherType = new Listener(router);
            // target and other both take WorkerMessage, while otherType takes only
            // CarsNotifyEventMessage, registered under target's ID.
            router.Register<WorkerMessage>(target);
            router.Register<WorkerMessage>(other);
            router.Register<CarsNotifyEventMessage>(otherType, target.ID);

            // Send returns true for a message addressed to target's ID.
            Assert.True(router.Send(new WorkerMessage(), target.ID));
            // The checks come after Dispose; the test relies on disposal letting the sent message
            // be handled first.
            target.Dispose();
            other.Dispose();
            otherType.Dispose();

            Assert.Single(target.Received);
            Assert.Empty(other.Received);
            Assert.Empty(otherType.Received);
        }

        [Theory]
        [InlineData("8.0.7.0", false)]
        [InlineData("8.0.7.1", true)]
        [InlineData("8.0.6.10", false)]
        [InlineData("8.1", true)]
        [InlineData("10.0.0.0", true)]
        public void SupportsWNSComparesVersionsPartByPart(string version, bool supports)
        {
            Assert.Equal(supports, DataModel.Common.Version.SupportsWNS(version));
        }

        [Fact]
        public void MessagesWithTheSameDescentAndStatesAreEqual()
        {
            var state = new MessageState { Type = MessageState.MessageStateType.Active };
            var descent = Guid.NewGuid();
            var first = new Message { DescentID = descent, DescentType = "Location", States = new List<MessageState> { state } };
            // Two separate Message objects with the same DescentID, DescentType and state must be
            // equal; a null DescentType makes them differ.
            var second = new Message { DescentID = descent, DescentType = "Location", States = new List<MessageState> { state } };

            Assert.True(first.Equals(second));
            Assert.False(first.Equals(new Message { DescentID = descent, DescentType = null, States = new List<MessageState> { state } }));
        }

        [Fact]
        public void DeviceCopyAndUpdateKeepTokenDatePositionAndVersion()
        {
            var device = new DataModel.Model.Device { Name = "phone", Latitude = 52.1, Longitude = 4.3, Version = "8.0.7.1" };
            // The token is set through SetNotificationToken, and NotificationUpDate is compared
            // along with it below.
            device.SetNotificationToken("token");

            var copy = DataModel.Model.Device.Copy(device);
            // Both Copy and Update onto an empty Device must carry over the token, its date, the
            // position and the version.
            var updated = new DataModel.Model.Device().Update(device);

            foreach (var other in new[] { copy, updated })
            {
                Assert.Equal(device.NotificationToken, other.NotificationToken);
                Assert.Equal(device.NotificationUpDate, other.NotificationUpDate);
                Assert.Equal(device.Latitude, other.Latitude);
                Assert.Equal(device.Longitude, other.Longitude);
                Assert.Equal(device.Version, other.Version);
            }
        }
    }
}
