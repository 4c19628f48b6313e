using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EllaVex.J1939;
using EllaVex.J1939.Interfaces;
using Xunit;

public class TransportProtocolTests
{
    // The longest transfer, 255 packets in CTS windows of 8: each window grants the packets left up to the last,
    // and packet 255 follows 254.
    [Fact]
    public async Task LongestRtsTransferCompletes()
    {
        var bus = new BlockingCollection<(J1939 to, ProtocolMessageEventArgs f)>();
        var received = new TaskCompletionSource<IJ1939Message>();
        using (var a = new J1939(0x25))
        using (var b = new J1939(0x30))
        {
            a.NewProtocolMessage += (s, e) => bus.Add((b, e));
            b.NewProtocolMessage += (s, e) => bus.Add((a, e));
            b.J1939MsgRx += (s, e) => received.TrySetResult(e.Msg);
            new Thread(() => { foreach (var x in bus.GetConsumingEnumerable()) x.to.AcceptMessage(x.f.ID, x.f.Extended, x.f.MessageLength, x.f.Data); }) { IsBackground = true }.Start();
            a.MessageRate = b.MessageRate = 1;
            a.Init(); b.Init();

            var msg = a.CreateMessage();
            msg.priority = 6; msg.PGN = 0xEF00; msg.dest = 0x30;
            msg.data = Enumerable.Range(1, 1785).Select(i => (byte)i).ToArray();
            a.SendMessage(msg);

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(20000)));
            Assert.Equal(msg.data, (await received.Task).data);
            bus.CompleteAdding();
        }
    }

    // The receiver's first CTS is lost: it repeats the CTS once, and the windows after it are granted as before,
    // up to the EndAck.
    [Fact]
    public async Task RtsTransferGoesOnAfterTheRepeatedCts()
    {
        var bus = new BlockingCollection<(J1939 to, ProtocolMessageEventArgs f)>();
        var received = new TaskCompletionSource<IJ1939Message>();
        var sent = new TaskCompletionSource<IJ1939Message>();
        int ctsSeen = 0;
        using (var a = new J1939(0x25))
        using (var b = new J1939(0x30))
        {
            a.NewProtocolMessage += (s, e) => bus.Add((b, e));
            b.NewProtocolMessage += (s, e) => { if (e.Data[0] != 0x11 || Interlocked.Increment(ref ctsSeen) > 1) bus.Add((a, e)); };
            b.J1939MsgRx += (s, e) => received.TrySetResult(e.Msg);
            a.J1939MsgTx += (s, e) => sent.TrySetResult(e.Msg);
            new Thread(() => { foreach (var x in bus.GetConsumingEnumerable()) x.to.AcceptMessage(x.f.ID, x.f.Extended, x.f.MessageLength, x.f.Data); }) { IsBackground = true }.Start();
            a.Init(); b.Init();

            var msg = a.CreateMessage();
            msg.priority = 6; msg.PGN = 0xEF00; msg.dest = 0x30;
            msg.data = Enumerable.Range(1, 100).Select(i => (byte)i).ToArray();
            a.SendMessage(msg);

            var done = Task.WhenAll(sent.Task, received.Task);
            Assert.Same(done, await Task.WhenAny(done, Task.Delay(5000)));
            Assert.Equal(msg.data, (await received.Task).data);
            bus.CompleteAdding();
        }
    }
}
