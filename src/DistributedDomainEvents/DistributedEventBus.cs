/*
 * Wraps an EasyNetQ bus created from a connection string. Subscribe registers a handler and
 * returns a DistributedEventBusSubscriptor, Publish sends without waiting, and Purge empties the
 * queue behind a subscriptor. Subscribe and Publish log failures through Tracker instead of
 * throwing.
 */
using System;
using System.Threading.Tasks;
using EasyNetQ;
using Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.DistributedDomainEvents
{
    public class DistributedEventBus : IDisposable
    {
        private readonly IBus bus;

        public DistributedEventBus(string connectionString)
        {
            this.bus = RabbitHutch.CreateBus(connectionString);
        }

        public DistributedEventBusSubscriptor Subscribe<T>(string subscriptionTag, Action<T> onMessage)
            where T : class
        {
            DistributedEventBusSubscriptor subscriptor = null;
            try
            {
                // subscriptionTag is the EasyNetQ subscription id, and onMessage runs for each
                // received message of type T.
                subscriptor = new DistributedEventBusSubscriptor(this.bus.Subscribe(subscriptionTag, onMessage));
            }
            catch (Exception ex)
            {
                // A failed subscription is logged and null is returned, so callers must check for
                // null before using or purging the result.
                Tracker.Exception(ex);
            }

            return subscriptor;
        }

        public virtual void Publish<T>(T message)
            where T : class
        {
            try
            {
                
                // Not awaited: exceptions thrown synchronously reach this catch, and later publish
                // failures are logged when the task faults.
                this.bus.PublishAsync(message).ContinueWith(
                    task => Tracker.Exception(task.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Tracker.Exception(ex);
            }
        }

        public void Purge(DistributedEventBusSubscriptor subscriptor)
        {
            // Removes the messages waiting in the subscriptor's queue.
            this.bus.Advanced.QueuePurge(subscriptor.GetQueue());
        }

        public void Dispose()
        {
            ((IDisposable)this.bus).Dispose();
        }
    }
}
