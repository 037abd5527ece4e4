/*
 * A static publish/subscribe hub keyed by the EventArgs type. Subscribe records one Subscription
 * in two multi-maps: one keyed by event type for Publish, and one keyed by subscriber for
 * Unsubscribe. Both maps hold strong references, so a subscriber stays reachable until it is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Framework.Generic;

namespace MELDADEX.Framework.MVVM
{
    public static class EventAggregator
    {
        /// <summary>
        ///Dictionary<EventType, Subscriber with handler> 
        /// </summary>
        private static DictionaryList<Type, Subscription> subcriptions = new DictionaryList<Type, Subscription>();

        private static DictionaryList<object,Subscription> subcribers = new DictionaryList<object, Subscription>();
        
        public static void Subscribe<T>(this object subscriber, Action< T> action) where T : EventArgs
        {
            var subcription =new Subscription() { EventArgsType= typeof(T), Handler = action,Subscriber=subscriber };
            subcriptions.Add(typeof(T), subcription);
            subcribers.Add(subscriber, subcription);
        }

        public static void Publish<T>( T args) where T : EventArgs
        {
            if (!subcriptions.ContainsKey(typeof(T))) return;
            // Lookup uses the static type T of the Publish call, not the runtime type of args, so
            // only handlers subscribed for exactly that type run.
            foreach (var sub in subcriptions[typeof(T)])
            {
                if(sub.Subscriber != null && sub.Handler != null)
                    (sub.Handler as Action<T>)?.Invoke(args);
            }
        }

        public static void Unsubscribe<T>(this object subscriber,Action<T> action) where T : EventArgs
        {
            var argType = typeof(T);
            // Delegate == compares target and method, so passing the same method again finds the
            // subscription made earlier.
            var subInfoList = subcribers[subscriber].Where(o => o.EventArgsType == argType && Equals(o.Handler, action))?.ToList();
            if (subInfoList == null) return;
            foreach (var subInfo in subInfoList)
            {
                subcribers.Remove(subscriber, subInfo);
                subcriptions.Remove(argType, subInfo);
            }
        }

        public static void Unsubscribe(this object subscriber)
        {
            if (!subcribers.ContainsKey(subscriber)) return;
            foreach (var subInfo in subcribers[subscriber].ToList()) subcriptions.Remove(subInfo.EventArgsType, subInfo);
            subcribers.Remove(subscriber);
        }
    }

    class Subscription
    {
        public object Subscriber { get; set; }
        public Type EventArgsType { get; set; }
        public object Handler { get; set; }
    }
}
