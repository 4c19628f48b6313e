/*
 * Packs CommandByteData into the first byte of a CANopen SDO request and unpacks response bytes
 * back into CommandByteData. Encoding picks a private builder by CommandSpecifier; each builder
 * starts from a fixed top-three-bit constant and ORs in flags and counts. Decoding reads the top
 * three bits through ByteArrayHelper.ExtractBytes, then hands the whole byte to a per-response
 * parser that reads the lower fields. The two directions use separate tables, so a byte built here
 * does not decode back to its own specifier: 0x20 is a download request when encoded but reads
 * back as a download segment response. The class has no fields, so every call works only on its
 * arguments.
 */
namespace CommServices.Helper
{
    public class CANOpenCommandByteHelper
    {
        /// <summary>
        /// Returns 0x00 for any specifier without a builder here, including every response
        /// specifier. A non-last download segment with a clear toggle bit also encodes to 0x00, so
        /// the two cannot be told apart from the result.
        /// </summary>
        public byte EncodeSDOCommandByte(CommandByteData data)
        {
            switch (data.CommandSpecifier)
            {
                case SDOCommandSpecifier.UploadRequest:
                    return EncodeUploadRequestCommandByte();
                case SDOCommandSpecifier.DownloadRequest:
                    return EncodeDownloadRequestCommandByte(data);
                case SDOCommandSpecifier.UploadSegmentRequest:
                    return EncodeUploadSegmentRequestCommandByte(data);
                case SDOCommandSpecifier.DownloadSegmentRequest:
                    return EncodeDownloadSegmentRequestCommandByte(data);
                case SDOCommandSpecifier.BlockUploadRequest:
                    return EncodeBlockUploadRequestCommandByte(data);
                case SDOCommandSpecifier.BlockDownloadRequest:
                    return EncodeBlockDownloadRequestCommandByte(data);
                default:
                    return 0x00;
            }
        }
        /// <summary>
        /// Returns null for a top-three-bit value with no case, such as 0x80 or 0xE0, and also when
        /// a sub-parser rejects the lower bits, so callers must check for null.
        /// </summary>
        public CommandByteData DecodeCommandByte(byte commandByte)
        {
            // On a one-byte array the byte-order swap changes nothing, so this yields (commandByte
            // >> 5) & 7. Shifting that back by 5 gives commandByte & 0xE0, e.g. 0x4F → 2 → 0x40.
            var value = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 5, 3, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
            var result = (byte)(value << 5);
            switch (result)
            {
                case 0x40:
                    return EncodeUploadResponseCommandByte(commandByte);
                case 0x60:
                    return EncodeDownloadResponseCommandByte();
                case 0x00:
                    return EncodeUploadSegmentResponseCommandByte(commandByte);
                case 0x20:
                    return EncodeDownloadSegmentResponseCommandByte(commandByte);
                case 0xC0:
                    return EncodeBlockUploadResponseCommandByte(commandByte);                  
                case 0xA0:
                    return EncodeBlockDownloadResponseCommandByte(commandByte);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Bit 2 is read as the CRC flag and bits 0-1 (commandByte &amp; 3) pick the sub-command;
        /// the pattern 3 returns null. Only the InitResponse result carries CRCSupported.
        /// </summary>
        private CommandByteData EncodeBlockDownloadResponseCommandByte(byte commandByte)
        {
            var crcSupported = (commandByte & (1 << 2)) != 0;

            var v = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 0, 2, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
            switch (v)
            {
                case 0:
                    return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.BlockDownloadResponse, CRCSupported = crcSupported, SubCommandSpecifier = SDOSubCommandSpecifier.InitResponse };
                case 1:
                    return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.BlockDownloadResponse, SubCommandSpecifier = SDOSubCommandSpecifier.EndBlock };
                case 2:
                    return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.BlockDownloadResponse, SubCommandSpecifier = SDOSubCommandSpecifier.ConfirmBlock };
                default: return null;
            }
        }

        /// <summary>
        /// Only bit 0 picks the sub-command, so bit 1 is ignored and any byte with bit 0 clear is
        /// an InitResponse carrying the bit 2 CRC flag.
        /// </summary>
        private CommandByteData EncodeBlockUploadResponseCommandByte(byte commandByte)
        {
            var crcSupported = (commandByte & (1 << 2)) != 0;

            var v = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 0, 1, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
            switch (v)
            {
                case 0:
                    return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.BlockUploadResponse, CRCSupported = crcSupported, SubCommandSpecifier = SDOSubCommandSpecifier.InitResponse };
                case 1:
                    var bytesCount = 7;
                    // Bits 2-4 hold how many of the seven data bytes are unused, e.g. 0xC5 has bit
                    // 0 set and (0xC5 >> 2) & 7 = 1, giving BytesCount 6.
                    var bytesToSubtract = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 2, 3, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
                    bytesCount -= bytesToSubtract;
                    return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.BlockUploadResponse, SubCommandSpecifier = SDOSubCommandSpecifier.EndBlock, BytesCount = bytesCount };
                default: return null;
            }
        }
        private CommandByteData EncodeDownloadSegmentResponseCommandByte(byte commandByte)
        {
            // Only the toggle bit (bit 4) is read; the rest of the byte is ignored.
            var toggleBit = (commandByte & (1 << 4)) != 0;
            return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.DownloadSegmentResponse, ToggleBit = toggleBit };
        }

        private CommandByteData EncodeUploadSegmentResponseCommandByte(byte commandByte)
        {
            var toggleBit = (commandByte & (1 << 4)) != 0;
            var tailByte = (commandByte & (1 << 0)) != 0;

            // A non-last segment counts as seven data bytes. For the last one, bits 1-3 give the
            // unused count, e.g. 0x0B → (0x0B >> 1) & 7 = 5 → BytesCount 2.
            var bytesCount = 7;
            if (tailByte)
            {
                var v = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 1, 3, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
                bytesCount -= v;
            }

            return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.UploadSegmentResponse, IsLastSegment = tailByte, ToggleBit = toggleBit, BytesCount = bytesCount };
        }

        private CommandByteData EncodeDownloadResponseCommandByte()
        {
            return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.DownloadResponse };
        }

        /// <summary>
        /// Bit 0 is read as the expedited flag and bit 1 as size indicated. BytesCount stays 0
        /// unless both are set; then bits 2-3 give the unused count out of four, e.g. 0x4F → (0x4F
        /// &gt;&gt; 2) &amp; 3 = 3 → BytesCount 1.
        /// </summary>
        private CommandByteData EncodeUploadResponseCommandByte(byte commandByte)
        {
            var expandedAcknowledge = (commandByte & (1 << 0)) != 0;
            var sizeIndicated = (commandByte & (1 << 1)) != 0;

            var bytesCount = 0;
            if (expandedAcknowledge && sizeIndicated)
            {
                var v = ByteArrayHelper.ExtractBytes(new byte[] { commandByte }, bitPosition: 2, bitLength: 2, Common.ByteOrder.BigEndian, Common.ByteOrder.BigEndian)[0];
                bytesCount = 4 - v;
            }

            return new CommandByteData { CommandSpecifier = SDOCommandSpecifier.UploadResponse, IsExpedited = expandedAcknowledge, IsSizeIndicated = sizeIndicated, BytesCount = bytesCount };
        }

        /// <summary>
        /// Starts from 0xC0 and sets the lower bits per sub-command, and an unlisted sub-command
        /// returns 0xC0 unchanged. InitRequest puts CRCSupported in bit 2 and IsSizeIndicated in
        /// bit 1, while ConfirmBlock sets bit 1.
        /// </summary>
        private byte EncodeBlockDownloadRequestCommandByte(CommandByteData commandByteData)
        {
            byte result = 0xC0;

            switch (commandByteData.SubCommandSpecifier)
            {
                case SDOSubCommandSpecifier.InitRequest:
                    var crcSupportedBitPosition = 2;
                    // The else branch clears a bit that is already clear in 0xC0, so before the
                    // size flag the result is 0xC0 or 0xC4.
                    if (commandByteData.CRCSupported)
                        result |= (byte)(1 << crcSupportedBitPosition);
                    else
                        result &= (byte)~(1 << crcSupportedBitPosition);

                    if (commandByteData.IsSizeIndicated)
                        result |= (byte)0x02;
                    break;
                case SDOSubCommandSpecifier.ConfirmBlock:
                    result |= (byte)0x02;
                    break;
                case SDOSubCommandSpecifier.EndBlock:
                    // On EndBlock bit 0 marks the end sub-command and is set whether or not CRC is supported.
                    if (commandByteData.CRCSupported)
                        result |= (byte)0x01;
                    else
                        result |= (byte)0x01;

                    var bytesCountBitLength = 7 - 5;
                    // The shift is 2, putting the unused-byte count in bits 2-4, and BytesCount 0
                    // writes 0 there instead of 7. E.g. BytesCount 3 → 4 << 2 = 0x10 → 0xD1, while
                    // BytesCount 0 → 0xC1.
                    result |= (byte)((commandByteData.BytesCount == 0 ? 0 : 7 - commandByteData.BytesCount) << bytesCountBitLength);
                    break;
                default: break;
            }

            return result;
        }

        /// <summary>
        /// Same layout as the block download builder but starting from 0xA0, with StartBlock
        /// setting bits 0-1 to 3; an unlisted sub-command returns 0xA0.
        /// </summary>
        private byte EncodeBlockUploadRequestCommandByte(CommandByteData commandByteData)
        {
            byte result = 0xA0;

            switch (commandByteData.SubCommandSpecifier)
            {
                case SDOSubCommandSpecifier.InitRequest:
                    var crcSupportedBitPosition = 2;
                    if (commandByteData.CRCSupported)
                        result |= (byte)(1 << crcSupportedBitPosition);
                    else
                        result &= (byte)~(1 << crcSupportedBitPosition);
                    break;
                case SDOSubCommandSpecifier.StartBlock:
                    result |= (byte)0x03;
                    break;
                case SDOSubCommandSpecifier.ConfirmBlock:
                    result |= (byte)0x02;
                    break;
                case SDOSubCommandSpecifier.EndBlock:
                    result |= 0x01;

                    var bytesCountBitLength = 7 - 5;
                    // Unlike the block download builder, BytesCount 0 is not special-cased: it
                    // writes 7 << 2 = 0x1C, giving 0xBD, while BytesCount 7 gives 0xA1.
                    result |= (byte)((7 - commandByteData.BytesCount) << bytesCountBitLength);
                    break;
                default: break;
            }

            return result;
        }

        /// <summary>
        /// Top three bits stay zero and bit 4 carries the toggle. Only on the last segment is bit 0
        /// set and 7 - BytesCount written to bits 1-3, e.g. a last segment of 3 bytes with the
        /// toggle set: 0x10 | 0x01 | (4 &lt;&lt; 1) = 0x19.
        /// </summary>
        private byte EncodeDownloadSegmentRequestCommandByte(CommandByteData commandByteData)
        {
            // C = 0, T = 0, n = 0, c = 0
            byte result = 0x00;

            var toggleBitPosition = 4;
            if (commandByteData.ToggleBit)
                result |= (byte)(1 << toggleBitPosition);   // set toggle bit

            if (commandByteData.IsLastSegment)
            {
                var endSegmentBitPosition = 0;
                result |= (byte)(1 << endSegmentBitPosition);   // set end segment

                var bytesCountBitPosition = 1;
                result |= (byte)((7 - commandByteData.BytesCount) << bytesCountBitPosition);
            }

            return result;
        }

        /// <summary>
        /// Yields 0x60, or 0x70 with the toggle bit set; no other field is read.
        /// </summary>
        private byte EncodeUploadSegmentRequestCommandByte(CommandByteData commandByteData)
        {
            byte result = 0x60;

            // Toggle bit
            var toggleBitPosition = 4;
            if (commandByteData.ToggleBit)
                result |= (byte)(1 << toggleBitPosition); // Set toggle bit

            return result;
        }

        /// <summary>
        /// Starts from 0x20, with bit 0 for expedited and bit 1 for size indicated. The unused-byte
        /// count in bits 2-3 is written only when both are set.
        /// </summary>
        private byte EncodeDownloadRequestCommandByte(CommandByteData commandByteData)
        {
            byte result = 0x20;

            // Expedited transfer flag
            if (commandByteData.IsExpedited)
            {
                var expeditedTransferBitPosition = 0;
                result |= (byte)(1 << expeditedTransferBitPosition); // Set expedited transfer flag
            }

            // Size indicated flag
            if (commandByteData.IsSizeIndicated)
            {
                var sizeIndicatedBitPosition = 1;
                result |= (byte)(1 << sizeIndicatedBitPosition); // Set size indicated flag
            }

            // Number of bytes not containing data
            if (commandByteData.IsExpedited && commandByteData.IsSizeIndicated)
            {
                var bitShift = 2; // Bit position shift for the number of bytes not containing data
                // E.g. expedited with BytesCount 2: 0x20 | 0x01 | 0x02 | (2 << 2) = 0x2B.
                result |= (byte)((4 - commandByteData.BytesCount) << bitShift); // Encode number of bytes not containing data
            }

            return result;
        }

        /// <summary>
        /// The constant ignores every field of the request data.
        /// </summary>
        private byte EncodeUploadRequestCommandByte()
        {
            return 0x40;
        }
    }
}
