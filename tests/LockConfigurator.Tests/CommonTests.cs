/*
 * Checks that TimeContext converts between Unix seconds and local DateTime, and checks
 * AsyncTimer's start, stop and interval rules; the timer tests wait against bounded deadlines, so
 * a broken timer fails instead of hanging.
 */
using LockConfigurator.Common;
using LockConfigurator.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LockConfigurator.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TimeContext_UnixSecondsRoundTrip()
        {
            var time = new TimeContext(1700000000);

            Assert.Equal(1700000000, time.UtsSeconds);
            // DateTime is the local time of the Unix seconds, and FromDateTime maps it back to the
            // same count.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime, time.DateTime);
            Assert.Equal(time.UtsSeconds, TimeContext.FromDateTime(time.DateTime).UtsSeconds);
        }

        [Fact]
        public async Task AsyncTimer_TicksUntilStopped()
        {
            var timer = new AsyncTimer { Interval = TimeSpan.FromMilliseconds(10) };
            int ticks = 0;
            timer.Tick += (s, e) => Interlocked.Increment(ref ticks);

            timer.Start();
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (Volatile.Read(ref ticks) < 3 && DateTime.UtcNow < deadline)
                await Task.Delay(10);
            await timer.StopAsync();
            int stoppedAt = Volatile.Read(ref ticks);
            // An unchanged count 100 ms after StopAsync shows that no tick fires once StopAsync
            // has returned.
            await Task.Delay(100);

            Assert.True(stoppedAt >= 3);
            Assert.False(timer.IsEnabled);
            Assert.Equal(stoppedAt, Volatile.Read(ref ticks));
        }

        [Fact]
        public async Task AsyncTimer_StopAsyncWaitsForRunningTick()
        {
            var timer = new AsyncTimer { Interval = TimeSpan.FromMilliseconds(1) };
            var started = new TaskCompletionSource();
            bool finished = false;
            timer.TickAsync += async (s, e, ct) =>
            {
                started.TrySetResult();
                // CancellationToken.None keeps the delay from being cut short, so finished is true
                // only if StopAsync waits out the whole 200 ms tick.
                await Task.Delay(200, CancellationToken.None);
                finished = true;
            };

            timer.Start();
            await started.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await timer.StopAsync();

            Assert.True(finished);
        }

        [Fact]
        public void AsyncTimer_RejectsNegativeInterval()
        {
            // The Interval setter itself rejects the negative value, before any Start.
            Assert.Throws<ArgumentOutOfRangeException>(() => new AsyncTimer { Interval = TimeSpan.FromMilliseconds(-1) });
        }
    }
}
