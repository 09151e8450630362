// Stand-in for the older EasyNetQ API that this library calls (RabbitHutch.CreateBus, IBus.Subscribe,
// IBus.PublishAsync, IAdvancedBus.QueuePurge, ISubscriptionResult, IQueue); no version of EasyNetQ
// that has it is served here. It hands on to RabbitMQ.Client, with the message body as JSON: one
// fanout exchange per message type, one queue per message type and subscription id.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EasyNetQ.Topology;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace EasyNetQ
{
    public interface IBus : IDisposable
    {
        IAdvancedBus Advanced { get; }
        ISubscriptionResult Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class;
        Task PublishAsync<T>(T message) where T : class;
    }

    public interface IAdvancedBus
    {
        void QueuePurge(IQueue queue);
    }

    public interface ISubscriptionResult : IDisposable
    {
        IQueue Queue { get; }
    }

    public static class RabbitHutch
    {
        /// <summary>
        /// Reads "host=...;port=...;virtualHost=...;username=...;password=..."; the bus connects
        /// when first used.
        /// </summary>
        public static IBus CreateBus(string connectionString)
        {
            var values = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0].Trim().ToLowerInvariant(), pair => pair.Length > 1 ? pair[1].Trim() : string.Empty);

            var factory = new ConnectionFactory { DispatchConsumersAsync = false };
            string value;
            if (values.TryGetValue("host", out value)) factory.HostName = value;
            if (values.TryGetValue("port", out value)) factory.Port = int.Parse(value);
            if (values.TryGetValue("virtualhost", out value)) factory.VirtualHost = value;
            if (values.TryGetValue("username", out value)) factory.UserName = value;
            if (values.TryGetValue("password", out value)) factory.Password = value;

            return new RabbitBus(factory);
        }
    }

    internal class RabbitBus : IBus, IAdvancedBus
    {
        private readonly ConnectionFactory factory;
        private readonly object sync = new object();
        private IConnection connection;
        private IModel publishChannel;

        public RabbitBus(ConnectionFactory factory)
        {
            this.factory = factory;
        }

        public IAdvancedBus Advanced
        {
            get { return this; }
        }

        public ISubscriptionResult Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class
        {
            var channel = Connection().CreateModel();
            var exchange = DeclareExchange<T>(channel);
            var queue = new Queue(typeof(T).FullName + ":" + subscriptionId);
            channel.QueueDeclare(queue.Name, durable: true, exclusive: false, autoDelete: false);
            channel.QueueBind(queue.Name, exchange, string.Empty);

            var consumer = new EventingBasicConsumer(channel);
            // When onMessage throws, BasicAck is skipped and the delivery stays unacknowledged on
            // this channel. EasyNetQ, by default, acks such a message and publishes it to its
            // error queue.
            consumer.Received += (sender, delivery) =>
            {
                var message = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(delivery.Body.ToArray()));
                onMessage(message);
                channel.BasicAck(delivery.DeliveryTag, false);
            };
            var consumerTag = channel.BasicConsume(queue.Name, false, consumer);

            return new SubscriptionResult(queue, channel, consumerTag);
        }

        public Task PublishAsync<T>(T message) where T : class
        {
            lock (sync)
            {
                if (publishChannel == null)
                    publishChannel = Connection().CreateModel();

                var exchange = DeclareExchange<T>(publishChannel);
                var properties = publishChannel.CreateBasicProperties();
                properties.Persistent = true;
                properties.Type = typeof(T).FullName;
                publishChannel.BasicPublish(exchange, string.Empty, properties, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
            }

            return Task.FromResult(0);
        }

        public void QueuePurge(IQueue queue)
        {
            using (var channel = Connection().CreateModel())
                channel.QueuePurge(queue.Name);
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (connection == null)
                    return;

                connection.Dispose();
                connection = null;
                publishChannel = null;
            }
        }

        private static string DeclareExchange<T>(IModel channel)
        {
            var exchange = typeof(T).FullName;
            // A fanout exchange ignores routing keys, so every queue bound to a type's exchange
            // gets each message of that type. EasyNetQ's default conventions declare topic
            // exchanges instead.
            channel.ExchangeDeclare(exchange, ExchangeType.Fanout, durable: true);
            return exchange;
        }

        private IConnection Connection()
        {
            lock (sync)
            {
                if (connection == null)
                    connection = factory.CreateConnection();

                return connection;
            }
        }
    }

    internal class SubscriptionResult : ISubscriptionResult
    {
        private readonly IModel channel;
        private readonly string consumerTag;

        public SubscriptionResult(IQueue queue, IModel channel, string consumerTag)
        {
            Queue = queue;
            this.channel = channel;
            this.consumerTag = consumerTag;
        }

        public IQueue Queue { get; private set; }

        /// <summary>
        /// Cancels the consumer, so its handler gets no more messages; the queue stays.
        /// </summary>
        public void Dispose()
        {
            if (!channel.IsOpen)
                return;

            channel.BasicCancel(consumerTag);
            channel.Close();
        }
    }

    internal class Queue : IQueue
    {
        public Queue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace EasyNetQ.Topology
{
    public interface IQueue
    {
        string Name { get; }
    }
}
