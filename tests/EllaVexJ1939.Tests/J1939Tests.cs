using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EllaVex.J1939;
using EllaVex.J1939.Interfaces;
using Xunit;

public class J1939Tests
{
    static J1939Name Name(uint identity, byte vehicleSystem = 0) => new J1939Name { Function = 129, IdentityNumber = identity, VehicleSystem = vehicleSystem };

    [Theory]
    [InlineData(0x50u, 0, false)]   // the other node's name dominates: this node gives up its address
    [InlineData(0x50u, 1, true)]    // the other's vehicle system (above the identity in the name) is higher: this node's name dominates, it keeps the address and claims again
    public void AddressClaim_IsSentAndArbitrated(uint otherIdentity, byte otherVehicleSystem, bool keeps)
    {
        var frames = new List<ProtocolMessageEventArgs>();
        using (var node = new J1939(0x25, Name(0x100)))
        {
            node.NewProtocolMessage += (s, e) => frames.Add(e);
            node.Init(false);
            Assert.True(node.AddressClaimed);
            Assert.Equal(0x18EEFF25u, frames[0].ID);
            Assert.Equal(Name(0x100).ToByteArr(), frames[0].Data);

            node.AcceptMessage(0x18EEFF25, true, 8, Name(otherIdentity, otherVehicleSystem).ToByteArr());

            Assert.Equal(keeps, node.AddressClaimed);
            Assert.Equal(keeps ? 0x25u : 0xFEu, node.SourceAddress);
            Assert.Equal(keeps ? 0x18EEFF25u : 0x18EEFFFEu, frames.Last().ID);
        }
    }

    [Theory]
    [InlineData(0x30u, 0xEF00u)]              // RTS/CTS to one node
    [InlineData(0x30u, 0xFEEBu)]              // RTS/CTS of a PDU2 PGN (the answer to a node's request): the CTS finds the transfer
    [InlineData(J1939.GLOBAL_ADDRESS, 0xEF00u)] // BAM to all
    public async Task MultiPacketMessage_ReachesOtherNode(uint dest, uint pgn)
    {
        var bus = new BlockingCollection<(J1939 to, ProtocolMessageEventArgs f)>();
        var received = new TaskCompletionSource<IJ1939Message>();
        var sent = new TaskCompletionSource<IJ1939Message>();
        using (var a = new J1939(0x25, Name(1)))
        using (var b = new J1939(0x30, Name(2)))
        {
            ProtocolMessageEventArgs announce = null;
            a.NewProtocolMessage += (s, e) => { announce = announce ?? e; bus.Add((b, e)); };
            b.NewProtocolMessage += (s, e) => bus.Add((a, e));
            b.J1939MsgRx += (s, e) => received.TrySetResult(e.Msg);
            a.J1939MsgTx += (s, e) => sent.TrySetResult(e.Msg);
            new Thread(() => { foreach (var x in bus.GetConsumingEnumerable()) x.to.AcceptMessage(x.f.ID, x.f.Extended, x.f.MessageLength, x.f.Data); }) { IsBackground = true }.Start();
            a.Init(); b.Init();

            var msg = a.CreateMessage();
            msg.priority = 6; msg.PGN = pgn; msg.dest = dest;
            msg.data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            a.SendMessage(msg);

            Assert.Equal(dest == J1939.GLOBAL_ADDRESS ? 0x20 : 0x10, announce.Data[0]); // TP.CM BAM / RTS
            var done = Task.WhenAll(sent.Task, received.Task);
            Assert.Same(done, await Task.WhenAny(done, Task.Delay(3000)));
            var got = await received.Task;
            Assert.Equal(msg.data, got.data);
            Assert.Equal(pgn, got.PGN);
            Assert.Equal(0x25u, got.src);
            bus.CompleteAdding();
        }
    }

    // Reading freeze frames requests DM4 (PGN 65229, 0xFECD); it asked for 0xFEC5, which no ECU answers with freeze frames.
    [Fact]
    public void FreezeFrameRequestAsksForDm4()
    {
        var frames = new List<ProtocolMessageEventArgs>();
        using (var node = new J1939(0xF9))
        {
            node.NewProtocolMessage += (s, e) => frames.Add(e);
            node.Init();
            node.RequestPGN(DM4.PGN, 0x00);
            Assert.Equal(new byte[] { 0xCD, 0xFE, 0x00 }, frames.Single().Data);
        }
    }
}
