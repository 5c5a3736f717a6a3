// Stand-in for the ootii message dispatcher: a small working replacement with only the members that the game's
// scripts and the start program call. Messages are routed by their type name; a delayed one is held until that
// much game time has passed, pumped each frame by a hidden object of the scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.ootii.Messages
{
    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; }
        object Sender { get; }
        object Data { get; }
    }

    class Message : IMessage
    {
        public string Type { get; set; }
        public object Sender { get; set; }
        public object Data { get; set; }
        public float Due;
    }

    public static class MessageDispatcher
    {
        static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();
        static readonly List<Message> delayed = new List<Message>();
        static Pump pump;

        class Pump : MonoBehaviour
        {
            void Update()
            {
                foreach (Message message in delayed.Where(m => m.Due <= Time.time).ToList())
                {
                    delayed.Remove(message);
                    Deliver(message);
                }
            }
        }

        public static void AddListener(string rMessageType, MessageHandler rHandler, bool rImmediate)
        {
            if (!listeners.TryGetValue(rMessageType, out List<MessageHandler> handlers))
                listeners[rMessageType] = handlers = new List<MessageHandler>();
            handlers.Add(rHandler);
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler)
        {
            if (listeners.TryGetValue(rMessageType, out List<MessageHandler> handlers))
                handlers.Remove(rHandler);
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler, bool rImmediate) => RemoveListener(rMessageType, rHandler);

        public static void SendMessage(string rType) => SendMessage(null, rType, null, 0);

        /// <summary>Delivers to every listener of the type at once for a delay of 0, else after rDelay seconds of game time.</summary>
        public static void SendMessage(object rSender, string rType, object rData, float rDelay)
        {
            var message = new Message { Type = rType, Sender = rSender, Data = rData, Due = Time.time + rDelay };
            if (rDelay <= 0)
            {
                Deliver(message);
                return;
            }
            if (!pump)
                pump = new GameObject("MessageDispatcher").AddComponent<Pump>();
            delayed.Add(message);
        }

        static void Deliver(Message message)
        {
            if (listeners.TryGetValue(message.Type, out List<MessageHandler> handlers))
                foreach (MessageHandler handler in handlers.ToArray())
                    handler(message);
        }

        /// <summary>Forgets every listener and every message still held, for a new start of the game.</summary>
        public static void ClearListeners()
        {
            listeners.Clear();
            delayed.Clear();
        }
    }
}
