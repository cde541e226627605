// Stand-in for the outside message delivery (mail and instant messages): the program hands each
// message event to this handler, which keeps it in a list instead of sending it.
using JalleLor.Framework.Message.Events;
using OSharp.Core.Packs;
using OSharp.EventBuses;

namespace JalleLor.Stubs.Messages
{
    public class MessageDelivery : IEventHandler<MessageQueueEventData>, IEventHandler<MessageSendEventData>
    {
        private readonly List<object> _delivered = new List<object>();

        /// <summary>The messages handed over so far, oldest first.</summary>
        public IReadOnlyList<object> Delivered
        {
            get
            {
                lock (_delivered)
                {
                    return _delivered.ToList();
                }
            }
        }

        public Task HandleAsync(MessageQueueEventData eventData) => Record(eventData);

        public Task HandleAsync(MessageSendEventData eventData) => Record(eventData);

        private Task Record(object message)
        {
            lock (_delivered)
            {
                _delivered.Add(message);
            }
            return Task.CompletedTask;
        }
    }

    public class MessageDeliveryPack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;

        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddSingleton<MessageDelivery>();
            services.AddSingleton<IEventHandler<MessageQueueEventData>>(provider => provider.GetRequiredService<MessageDelivery>());
            services.AddSingleton<IEventHandler<MessageSendEventData>>(provider => provider.GetRequiredService<MessageDelivery>());
            return services;
        }
    }
}
