/*
 * Tests WorkerPool only through its public calls, by observing callbacks, the threads that ran
 * work, the number of live threads and how long Shutdown takes. Each test builds its own pool and
 * shuts it down in a finally block, so pool threads do not outlive the test. Waits use events and
 * SpinUntil with timeouts, so a stalled pool shows up as a failed assertion rather than a hung
 * run. Several tests depend on timing: their sleeps are sized against the idle thresholds they
 * set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using JalvaLor.Lib;
using JalvaLor.Lib.ThreadPooling;
using Xunit;

namespace Tests
{
    public class WorkerPoolTests
    {
        [Fact]
        public void QueuedWorkRunsOnPoolThreadsAndFiresCompletionAndExceptionCallbacks()
        {
            WorkerPool pool = new WorkerPool(1, 2);
            // The count is two, one Signal from each callback, so Wait succeeds only once both
            // have fired.
            CountdownEvent done = new CountdownEvent(2);
            Thread worker = null;
            object completed = null, failed = null;
            Exception error = null;
            try
            {
                WorkerItem ok = new WorkerItem { State = "s1", WorkDelegate = (ref bool run, object s) => worker = Thread.CurrentThread };
                ok.OnCompletionDelegate = s => { completed = s; done.Signal(); };
                WorkerItem bad = new WorkerItem { State = "s2", WorkDelegate = (ref bool run, object s) => { throw new InvalidOperationException("boom"); } };
                bad.OnExceptionDelegate = (s, ex) => { failed = s; error = ex; done.Signal(); };
                Assert.True(pool.AddWorkToQueue(ok));
                Assert.True(pool.AddWorkToQueue(bad));

                Assert.True(done.Wait(5000));
                Assert.NotSame(Thread.CurrentThread, worker);
                // The exception callback gets the thrown exception itself, as its message shows,
                // along with the item's own State.
                Assert.Equal(new object[] { "s1", "s2", "boom" }, new object[] { completed, failed, error.Message });
            }
            finally
            {
                pool.Shutdown();
            }
        }

        [Fact]
        public void IdleThreadsRetireDownToTheMinimumAndShutdownEndsThem()
        {
            // The pool is expected to grow to three threads and retire back to one; the sleeps
            // below treat the threshold of 150 as milliseconds.
            WorkerPool pool = new WorkerPool(1, 3) { IdleThresholdTime = 150 };
            List<Thread> threads = new List<Thread>();
            ManualResetEvent[] release = Enumerable.Range(0, 3).Select(i => new ManualResetEvent(false)).ToArray();
            try
            {
                foreach (ManualResetEvent gate in release)
                {
                    // Each item holds its thread until released, so the next item needs a new thread.
                    AutoResetEvent started = new AutoResetEvent(false);
                    pool.AddWorkToQueue((ref bool run, object s) => { lock (threads) threads.Add(Thread.CurrentThread); started.Set(); gate.WaitOne(); });
                    // The next item is queued only after this one holds its thread, so three items
                    // force three threads.
                    Assert.True(started.WaitOne(5000));
                }
                foreach (ManualResetEvent gate in release)
                {
                    gate.Set(); // staggered, so the threads do not reach their idle timeout together
                    // With a 60 ms gap and a 150 threshold, the threads go idle at about 150, 210
                    // and 270 ms, one after another.
                    Thread.Sleep(60);
                }

                Assert.Equal(3, threads.Distinct().Count());
                // Two threads retire and the minimum of one remains.
                Assert.True(SpinWait.SpinUntil(() => threads.Count(t => t.IsAlive) == 1, 5000));
                Thread.Sleep(400); // the one left has passed its idle time again and stays
                Assert.Equal(1, threads.Count(t => t.IsAlive));
                Assert.True(SpinWait.SpinUntil(() => pool.IsPoolIdle, 1000));
            }
            finally
            {
                // Gates are released even after a failed assertion, so no item keeps blocking
                // Shutdown.
                Array.ForEach(release, gate => gate.Set());
                pool.Shutdown();
            }
            // Checked after Shutdown returns, so Shutdown is expected to have ended every pool
            // thread by then.
            Assert.DoesNotContain(threads, t => t.IsAlive);
        }

        [Fact]
        public void AWorkItemThatStopsItsThreadDoesNotStallTheNextItem()
        {
            // With one thread, the second item runs only if the pool recovers after the first item
            // sets run to false.
            WorkerPool pool = new WorkerPool(1, 1);
            AutoResetEvent ran = new AutoResetEvent(false);
            try
            {
                pool.AddWorkToQueue((ref bool run, object s) => { run = false; ran.Set(); });
                Assert.True(ran.WaitOne(5000));
                // Gives the pool time to act on run being false before the next item arrives.
                Thread.Sleep(50);
                pool.AddWorkToQueue((ref bool run, object s) => ran.Set());
                Assert.True(ran.WaitOne(5000));
            }
            finally
            {
                pool.Shutdown();
            }
        }

        [Fact]
        public void WorkQueuedJustAsTheThreadGoesIdleIsNotLeftWaiting()
        {
            // With the default 60 s idle time, a wake-up lost between the queue check and the wait
            // would hold an item far past the 5 s allowed here.
            WorkerPool pool = new WorkerPool(1, 1);
            AutoResetEvent ran = new AutoResetEvent(false);
            try
            {
                // Each add lands just as the single thread finishes the previous item and heads
                // for its idle wait, which is where a lost wake-up would occur.
                for (int i = 0; i < 100000; i++)
                {
                    WorkerItem item = new WorkerItem { WorkDelegate = (ref bool run, object s) => { } };
                    item.OnCompletionDelegate = s => ran.Set();
                    pool.AddWorkToQueue(item);
                    Assert.True(ran.WaitOne(5000), "item " + i + " was left waiting");
                }
            }
            finally
            {
                pool.Shutdown();
            }
        }

        [Fact]
        public void ShutdownJustAfterWorkEndsTheThreadWithoutWaitingOutTheIdleTime()
        {
            for (int i = 0; i < 50; i++)
            {
                WorkerPool pool = new WorkerPool(1, 1);
                ManualResetEvent ran = new ManualResetEvent(false);
                WorkerItem item = new WorkerItem { WorkDelegate = (ref bool run, object s) => { } };
                item.OnCompletionDelegate = s => ran.Set();
                pool.AddWorkToQueue(item);
                Assert.True(ran.WaitOne(5000));
                Stopwatch watch = Stopwatch.StartNew();
                pool.Shutdown();
                // Under 5 seconds means Shutdown woke the idle thread rather than letting the
                // default idle time run out.
                Assert.True(watch.ElapsedMilliseconds < 5000, "shutdown " + i + " waited out the idle time");
            }
        }

        [Fact]
        public void ShortItemsWithAShortIdleTimeAllRunAndThreadsRetiringTogetherKeepTheMinimum()
        {
            // Items queued just as idle threads retire must still run, with no later Add to rescue them.
            WorkerPool pool = new WorkerPool(0, 4) { IdleThresholdTime = 20 };
            CountdownEvent done = new CountdownEvent(150);
            try
            {
                for (int i = 0; i < 150; i++)
                {
                    pool.AddWorkToQueue((ref bool run, object s) => done.Signal());
                    // Sleeps of 0 to 24 ms fall on both sides of the 20 threshold; for example, i
                    // = 21 sleeps 21 ms, so threads retire between adds.
                    Thread.Sleep(i % 25);
                }
                Assert.True(done.Wait(5000), done.CurrentCount + " items were left waiting");
            }
            finally
            {
                pool.Shutdown();
            }

            pool = new WorkerPool(1, 4) { IdleThresholdTime = 20 };
            List<Thread> threads = new List<Thread>();
            ManualResetEvent gate = new ManualResetEvent(false);
            try
            {
                for (int i = 1; i <= 4; i++)
                {
                    // Each item holds its thread, so the next item needs a new thread.
                    pool.AddWorkToQueue((ref bool run, object s) => { lock (threads) threads.Add(Thread.CurrentThread); gate.WaitOne(); });
                    // SpinUntil waits until item i has recorded its thread before the next item is
                    // queued.
                    Assert.True(SpinWait.SpinUntil(() => threads.Count == i, 5000));
                }
                gate.Set(); // all four reach their idle timeout together
                Thread.Sleep(300);
                // 300 ms is far past the threshold, and the minimum of one must survive even when
                // all four threads time out together.
                Assert.Equal(1, threads.Count(t => t.IsAlive));
            }
            finally
            {
                // Setting the gate again does nothing if it is already set, and it releases the
                // items if an assertion failed first.
                gate.Set();
                pool.Shutdown();
            }
        }

        [Fact]
        public void WorkWithoutADelegateIsRefused()
        {
            WorkerPool pool = new WorkerPool(1, 1);
            // A null item, an item without a WorkDelegate and a null delegate are each refused
            // with LibException.
            Assert.Throws<LibException>(() => pool.AddWorkToQueue((WorkerItem)null));
            Assert.Throws<LibException>(() => pool.AddWorkToQueue(new WorkerItem()));
            Assert.Throws<LibException>(() => pool.AddWorkToQueue((WorkerItem.Work)null));
            // None of the refused calls may have queued anything.
            Assert.Equal(0, pool.QueueLength);
            pool.Shutdown();
        }
    }
}
