/*
 * Holds an EasyNetQ subscription result so its queue can be passed to DistributedEventBus.Purge
 * and the subscription disposed when no longer needed.
 */
using System;
using EasyNetQ;
using EasyNetQ.Topology;

namespace Infrastructure.Core.DistributedDomainEvents
{
    public class DistributedEventBusSubscriptor : IDisposable
    {
        private readonly ISubscriptionResult subscription;

        public DistributedEventBusSubscriptor(ISubscriptionResult subscription)
        {
            this.subscription = subscription;
        }

        public IQueue GetQueue()
        {
            return this.subscription.Queue;            
        }

        public void Dispose()
        {
            ((IDisposable)this.subscription).Dispose();
        }
    }
}
