/*
 * Connects to a RabbitMQ broker and consumes one queue, turning each delivery into a UTF-8 string
 * on the `MessageRecieved` event. The constructor does all the setup in order: connection factory,
 * connection, channel, queue declaration, then consumer registration. The client is receiving
 * messages as soon as construction returns, and `Dispose` tears the same chain down.
 */
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Text;

namespace ControlService.Modules.RabbitMQ
{
    public class RabbitMQClient : IDisposable
    {
        private string _host;
        private string _virtualHost;
        private string _login;
        private string _password;
        private int _port;
        private ConnectionFactory _factory;
        private IConnection _connection;
        private IModel _channel;
        private string _queueName;
        private readonly EventingBasicConsumer _consumer;

        public RabbitMQClient(string host, int port, string login, string password, string virtualHost, string queueName, bool durable)
        {
            _host = host;
            _login = login;
            _password = password;
            _port = port;
            _virtualHost = virtualHost;
            _queueName = queueName;
            _factory = new ConnectionFactory()
            {
                HostName = _host,
                Port = _port,
                UserName = _login,
                Password = _password,
                VirtualHost = _virtualHost
            };

            _connection = _factory.CreateConnection();
            _channel = _connection.CreateModel();
            // The queue is declared non-durable, non-exclusive and not auto-deleted, with no extra
            // arguments. Declaring it when it already exists with the same flags is harmless.
            _channel.QueueDeclare(_queueName, false, false, false, null);

            _consumer = new EventingBasicConsumer(_channel);
            _consumer.Received += Received;
            // With `autoAck` set to true, the broker treats each message as handled once it is
            // delivered, so a message whose handler throws is not redelivered.
            _channel.BasicConsume(_queueName, true, _consumer);
        }

        private void Received(object model, BasicDeliverEventArgs ea)
        {
            var body = ea.Body.ToArray();
            // `Encoding.UTF8.GetString` replaces invalid byte sequences with replacement
            // characters rather than throwing.
            var message = Encoding.UTF8.GetString(body);

            if(MessageRecieved != null)
                MessageRecieved(this, message);
        }

        public event EventHandler<string> MessageRecieved;

        /// <summary>
        /// `Dispose` unsubscribes first so no more deliveries reach `MessageRecieved`, then closes
        /// the channel before the connection it belongs to.
        /// </summary>
        public void Dispose()
        {
            _consumer.Received -= Received;
            _channel?.Dispose();
            _connection?.Dispose();
        }
    }
}
