// Stand-in for the Raptor reflash library (RaptorInterfaceLibrary.RIL), which is not here: no Raptor protocol; it sends the .rpg file to the controller as raw CAN frames and reports the reflash states.
using System;
using System.Collections.Concurrent;
using System.IO;
using SelviTia.Interfaces;

namespace RaptorInterfaceLibrary
{
    public class RIL
    {
        /// <summary>CAN id the file's frames are sent on.</summary>
        public const uint RequestId = 0x18DA00F1;

        private readonly string _workingDir;
        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();

        public event EventHandler<ProtocolMessageEventArgs> NewProtocolMessage = delegate { };
        public event EventHandler<ReflashEventArgs> ReflashMessage = delegate { };
        public event EventHandler<MessageEventArgs> UserMessage = delegate { };

        public RIL(string workingDir, bool verbose)
        {
            _workingDir = workingDir;
        }

        /// <summary>Sends the file in 8-byte frames, each answered by the controller; throws when the file is missing, empty or a frame is not answered.</summary>
        public void Reflash(string rpgFlashFilePath)
        {
            string path = Path.IsPathRooted(rpgFlashFilePath) || _workingDir == null ? rpgFlashFilePath : Path.Combine(_workingDir, rpgFlashFilePath);
            byte[] image = File.ReadAllBytes(path);
            if (image.Length == 0)
                throw new InvalidDataException("Empty flash package: " + rpgFlashFilePath);
            foreach (var state in new[] { ReflashState.CONNECTING, ReflashState.INITIALIZING, ReflashState.BEGIN, ReflashState.ERASING, ReflashState.SOFTBOOT })
                Report(state, 0);
            for (int offset = 0; offset < image.Length; offset += 8)
            {
                var frame = new byte[Math.Min(8, image.Length - offset)];
                Array.Copy(image, offset, frame, 0, frame.Length);
                NewProtocolMessage(this, new ProtocolMessageEventArgs(true, RequestId, frame, (byte)frame.Length));
                if (!_received.TryTake(out _, 2000))
                    throw new TimeoutException("No answer from the controller");
                Report(ReflashState.APPLICATION, (offset + frame.Length) * 100 / image.Length);
            }
            Report(ReflashState.SHUTTINGDOWN, 100);
            Report(ReflashState.VERIFICATION, 100);
            Report(ReflashState.FINISHED, 100);
        }

        /// <summary>A frame received from the controller.</summary>
        public void AcceptProtocolMessage(uint id, bool extended, byte[] data, byte length) => _received.Add(data);

        /// <summary>Reports a state once it changes; each lasts a moment, as on a controller.</summary>
        private void Report(ReflashState state, int percent)
        {
            if (state != _state)
                System.Threading.Thread.Sleep(200);
            _state = state;
            ReflashMessage(this, new ReflashEventArgs(state, percent, null));
        }

        private ReflashState _state;
    }
}
