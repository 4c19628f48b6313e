/*
 * A J1939 message's priority, PGN, payload and addresses; length, source and timestamp are
 * read-only here.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public interface IJ1939Message
    {
        // properties
        uint priority { get; set; }
        uint PGN { get; set; }
        byte[] data { get; set; }

        int length { get; }
        uint dest { get; set; }
        uint src { get; }
        DateTime timestamp { get; }
    }
}
