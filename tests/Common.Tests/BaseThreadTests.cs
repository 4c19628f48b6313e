using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Common.GenericTypes;
using Xunit;

public class BaseThreadTests
{
    private sealed class Worker : BaseThread
    {
        public int Active, MaxActive, Runs;
        public void Run() => Start(new BaseThreadArguments { ThreadInterval = 1 });
        public void Halt() => Stop();
        protected override async Task<object?> ThreadOperation(BaseThreadArguments? args)
        {
            int now = Interlocked.Increment(ref Active);
            if (now > MaxActive) MaxActive = now;
            await Task.Delay(20);
            Interlocked.Decrement(ref Active);
            Interlocked.Increment(ref Runs);
            return null;
        }
    }

    // A monitor stopped and started again at once (before its loop finished the operation in progress)
    // runs one loop only once the operation in progress is done, not the old one beside the new one.
    [Fact]
    public void StopThenStartRunsOneLoop()
    {
        using (var worker = new Worker())
        {
            worker.Run();
            var watch = Stopwatch.StartNew();
            while (worker.Active == 0 && watch.ElapsedMilliseconds < 5000) Thread.Yield();
            worker.Halt();
            worker.Run();
            while (worker.Runs < 5 && watch.ElapsedMilliseconds < 5000) Thread.Sleep(10);
            worker.MaxActive = 0;
            while (worker.Runs < 40 && watch.ElapsedMilliseconds < 5000) Thread.Sleep(10);
            Assert.True(worker.Runs >= 40);
            Assert.Equal(1, worker.MaxActive);
        }
    }
}
