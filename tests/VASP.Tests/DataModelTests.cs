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
            var json = JsonConvert.SerializeObject(new WebMessage { Message = request, ID = request.ID });

            var read = JsonConvert.DeserializeObject<WebMessage>(json);

            Assert.IsType<ServiceRequestLocations>(read.Message);
            Assert.Equal(request.ID, read.Message.ID);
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
            var length = format > 3 ? 2 : 1;
            var stored = new YPAddressValue(new YPAddress(address, format, swap)) { Values = new List<int>(new int[length]) };

            stored.SetValue(value);

            Assert.Equal(value, stored.GetValue(format, swap));
        }

        private class Listener : Worker<WorkerMessage>
        {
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
            router.Register<WorkerMessage>(target);
            router.Register<WorkerMessage>(other);
            router.Register<CarsNotifyEventMessage>(otherType, target.ID);

            Assert.True(router.Send(new WorkerMessage(), target.ID));
            target.Dispose();
            other.Dispose();
            otherType.Dispose();

            Assert.Single(target.Received);
            Assert.Empty(other.Received);
            Assert.Empty(otherType.Received);
        }
    }
}
