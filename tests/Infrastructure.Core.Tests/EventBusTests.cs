/*
 * Runs DistributedEventBus against the broker named by the RabbitMq app setting. The first test
 * checks that a published event reaches each named subscription, that disposed subscriptions stop
 * receiving, and that purging and subscribing again gives a clean start. The second points the bus
 * at a port with no server and expects a null subscription and an error line on the console.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Infrastructure.Core.DistributedDomainEvents;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class EventBusTests
    {
        public class OrderPlaced
        {
            public int Id { get; set; }
        }

        private static readonly string RabbitMq = ConfigurationManager.AppSettings["RabbitMq"];

        /// <summary>
        /// Polls every 50 ms and stops after 10 seconds without failing, so the assertions after
        /// each wait decide the outcome.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10)) Thread.Sleep(50);
        }

        [Fact]
        public void PublishedEventsReachEverySubscriptionUntilDisposedOrPurged()
        {
            // A per-run suffix keeps these subscription names apart from names left on the same
            // broker by earlier runs.
            var run = Guid.NewGuid().ToString("N");
            var first = new ConcurrentBag<int>();
            var second = new ConcurrentBag<int>();
            var purged = new ConcurrentBag<int>();
            using (var subscriber = new DistributedEventBus(RabbitMq))
            using (var publisher = new DistributedEventBus(RabbitMq))
            {
                var firstSubscription = subscriber.Subscribe<OrderPlaced>("first" + run, e => first.Add(e.Id));
                subscriber.Subscribe<OrderPlaced>("second" + run, e => second.Add(e.Id));
                var purgedSubscription = subscriber.Subscribe<OrderPlaced>("purged" + run, e => purged.Add(e.Id));

                publisher.Publish(new OrderPlaced { Id = 1 });
                WaitFor(() => first.Count == 1 && second.Count == 1 && purged.Count == 1);
                Assert.Equal(new[] { 1 }, first);
                Assert.Equal(new[] { 1 }, second);

                // After disposal only second still receives, so WaitFor treats second reaching two
                // events as the sign that event 2 has been delivered.
                firstSubscription.Dispose();
                purgedSubscription.Dispose();
                publisher.Publish(new OrderPlaced { Id = 2 });
                WaitFor(() => second.Count == 2);
                // The test expects Purge to discard event 2 held for the disposed name, so
                // resubscribing under that name gets only event 3.
                subscriber.Purge(purgedSubscription);
                subscriber.Subscribe<OrderPlaced>("purged" + run, e => purged.Add(e.Id));
                publisher.Publish(new OrderPlaced { Id = 3 });
                WaitFor(() => purged.Count == 2);

                Assert.Equal(new[] { 1 }, first);
                // ConcurrentBag gives no order, so the values are sorted before comparing.
                Assert.Equal(new[] { 1, 3 }, purged.OrderBy(i => i));
            }
        }

        [Fact]
        public void ABusToAnUnreachableServerGivesNoSubscription()
        {
            using (var bus = new DistributedEventBus("host=127.0.0.1;port=1;username=guest;password=guest"))
            {
                DistributedEventBusSubscriptor subscription = null;
                // CaptureConsole returns what the action wrote to the console, which must include
                // an [Error] line from the failed connection.
                var output = Logs.CaptureConsole(() => subscription = bus.Subscribe<OrderPlaced>("nobody", e => { }));

                Assert.Null(subscription);
                Assert.Contains("[Error]", output);
            }
        }
    }
}
