/*
 * Checks that EventAggregator stops delivering a published event type once a handler, or every
 * handler of a subscriber object, is unsubscribed.
 */
using System;
using MELDADEX.Framework.MVVM;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class EventAggregatorTests
    {
        /// <summary>
        /// Each test publishes its own args type, so neither test's handler counts the other's
        /// publications on the static aggregator.
        /// </summary>
        private class HandlerArgs : EventArgs { }
        private class SubscriberArgs : EventArgs { }

        [Fact]
        public void Unsubscribing_a_handler_stops_delivery()
        {
            var subscriber = new object();
            var calls = 0;
            Action<HandlerArgs> handler = _ => calls++;
            subscriber.Subscribe(handler);

            EventAggregator.Publish(new HandlerArgs());
            // Removes only this handler; the second publish must not reach it, leaving one call.
            subscriber.Unsubscribe(handler);
            EventAggregator.Publish(new HandlerArgs());

            Assert.Equal(1, calls);
        }

        // MELDADEXFlashComponent.OnDispose calls Unsubscribe(this).
        [Fact]
        public void Unsubscribing_a_subscriber_stops_delivery()
        {
            var subscriber = new object();
            var calls = 0;
            subscriber.Subscribe<SubscriberArgs>(_ => calls++);

            EventAggregator.Publish(new SubscriberArgs());
            // The parameterless form drops every subscription held by this object.
            subscriber.Unsubscribe();
            EventAggregator.Publish(new SubscriberArgs());

            Assert.Equal(1, calls);
        }
    }
}
