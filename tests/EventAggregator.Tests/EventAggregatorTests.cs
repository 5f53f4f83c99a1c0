/*
 * Tests the singleton event aggregator. It covers delivery by UDP through its built-in DebugOutput
 * subscriber, which thread each PublishThread mode runs handlers on, and how subscription and the
 * generic type argument decide who receives. A Recorder subscribes to four event types and queues
 * each event with the receiving thread's id, so the test thread can wait for handlers that run
 * elsewhere.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EventAggregator;
using EventAggregator.Events.Debug;
using Xunit;

public class EventAggregatorTests
{
    public class EvA { public int N; }
    public class EvB { public string S; }
    public class EvC { public int N; }
    public class EvD { public int N; }

    private class Recorder : ISubscriber<EvA>, ISubscriber<EvB>, ISubscriber<EvC>, ISubscriber<EvD>
    {
        /// <summary>
        /// A blocking collection lets Next wait for events that handlers on other threads add.
        /// </summary>
        public readonly BlockingCollection<Tuple<object, int>> Received = new BlockingCollection<Tuple<object, int>>();
        public void OnEventHandler(EvA e) { Received.Add(Tuple.Create((object)e, Thread.CurrentThread.ManagedThreadId)); }
        public void OnEventHandler(EvB e) { Received.Add(Tuple.Create((object)e, Thread.CurrentThread.ManagedThreadId)); }
        public void OnEventHandler(EvC e) { Received.Add(Tuple.Create((object)e, Thread.CurrentThread.ManagedThreadId)); }
        public void OnEventHandler(EvD e) { Received.Add(Tuple.Create((object)e, Thread.CurrentThread.ManagedThreadId)); }

        public Tuple<object, int> Next()
        {
            Tuple<object, int> t;
            // Waits up to 5 seconds, then fails with the message.
            Assert.True(Received.TryTake(out t, 5000), "event not delivered");
            return t;
        }
    }

    // HW-20: the program's own DebugOutput subscriber forwards a published DebugOutput by UDP to 127.0.0.1:9191.
    [Fact]
    public void HW20_DebugOutputPublishedReachesUdp9191()
    {
        // Binding 9191 before publishing means the datagram has a receiver. ReceiveTimeout makes
        // Receive throw rather than hang if nothing comes.
        using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9191)))
        {
            listener.Client.ReceiveTimeout = 5000;
            EventAggregator.EventAggregator.Instance.Publish(new DebugOutput("Kamera an"), PublishThread.CURRENT_THREAD);
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Other tests on this machine may send their own debug output to the port meanwhile.
            string text;
            do text = Encoding.UTF8.GetString(listener.Receive(ref from));
            while (text != "Kamera an");
        }
    }

    // HW-20: every thread mode that runs without WPF, by the names the callers use.
    [Fact]
    public void HW20_PublishInEachThreadMode()
    {
        var agg = EventAggregator.EventAggregator.Instance;
        var r = new Recorder();
        agg.Subscribe(r);
        try
        {
            var me = Thread.CurrentThread.ManagedThreadId;

            agg.Publish(new EvA { N = 1 }, PublishThread.CURRENT_THREAD);
            var t = r.Next();
            Assert.Equal(1, ((EvA)t.Item1).N);
            Assert.Equal(me, t.Item2);

            agg.Publish(new EvB { S = "x" }, PublishThread.Background);
            t = r.Next();
            Assert.Equal("x", ((EvB)t.Item1).S);
            // Background runs the handler on a thread other than the test's.
            Assert.NotEqual(me, t.Item2);

            // Separate event thread (HardwareAbstraction): same thread for one type, in publish order.
            for (var i = 0; i < 20; i++)
                agg.Publish(new EvC { N = i }, PublishThread.HardwareAbstraction);
            // Collects the handler thread ids. One id that differs from the test thread shows that
            // all 20 EvC events ran on the same separate thread, and the index check shows they
            // kept publish order.
            var threads = new HashSet<int>();
            for (var i = 0; i < 20; i++)
            {
                t = r.Next();
                Assert.Equal(i, ((EvC)t.Item1).N);
                threads.Add(t.Item2);
            }
            Assert.Single(threads);
            Assert.DoesNotContain(me, threads);
        }
        finally
        {
            // The aggregator is shared by all tests, so the recorder is removed even if an
            // assertion fails.
            agg.Unsubscribe(r);
        }
    }

    [Fact]
    public void UnsubscribedObjectGetsNothing_AndOnlyTheCompileTimeTypeMatches()
    {
        var agg = EventAggregator.EventAggregator.Instance;
        var r = new Recorder();
        agg.Subscribe(r);
        // Publishing as object matches subscribers of object, not of EvD, so the recorder gets
        // nothing.
        agg.Publish<object>(new EvD { N = 1 }, PublishThread.CURRENT_THREAD);
        Assert.Equal(0, r.Received.Count);
        agg.Unsubscribe(r);
        agg.Publish(new EvD { N = 2 }, PublishThread.CURRENT_THREAD);
        Assert.Equal(0, r.Received.Count);
        Assert.Throws<ArgumentNullException>(() => agg.Subscribe(null));
    }
}
