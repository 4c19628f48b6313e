/*
 * Holds the fields of an 8-byte J1939 NAME, unpacks them from bytes in the constructor and packs
 * them back in ToByteArr, with both using the same bit positions. Arbitrate compares two names
 * field by field in a fixed order, and the first field that differs decides the result. When the
 * capability flags differ, it returns the other name's flag. For every later field, the lower
 * value wins. Two equal names return false.
 */
using System;

namespace EllaVex.J1939
{
    public class J1939Name
    {
        /// <summary>
        /// Public fields are not range-checked, so ToByteArr masks values wider than their slot,
        /// for example ECUInstance 9 packs as 9 &amp; 7 = 1.
        /// </summary>
        public bool ArbAddrCapable;
        public byte IndustryGroup;
        public byte VehicleSystemInstance;
        public byte VehicleSystem;
        public byte Function;
        public byte FunctionInstance;
        public byte ECUInstance;
        public ushort ManufacturerCode;
        public UInt32 IdentityNumber;

        /// <summary>
        /// All fields are zero, unlike NewJ1939Name, which presets Function, ManufacturerCode and
        /// IdentityNumber.
        /// </summary>
        public J1939Name()
        {
            this.ArbAddrCapable = false;
            this.IndustryGroup = 0;
            this.VehicleSystem = 0;
            this.VehicleSystemInstance = 0;
            this.Function = 0;
            this.FunctionInstance = 0;
            this.ECUInstance = 0;
            this.ManufacturerCode = 0;
            this.IdentityNumber = 0;
        }

        public J1939Name(byte[] b)
        {
            // A null array fails on the Length access before this check.
            if (b.Length != 8)
                throw new ArgumentException("Byte array must be of length 8.");

            // create name identifier from the passed byte[]
            this.IdentityNumber = (UInt32)b[0] | ((UInt32)b[1] << 8) | (((UInt32)b[2] & 0x1f) << 16);
            // The 11-bit code takes its low 3 bits from the top of byte 2 and its high 8 bits from
            // byte 3. For example, b[2]=0xE0 and b[3]=0x08 give 7 | 0x40 = 71.
            this.ManufacturerCode = (ushort)((b[2] & 0xe0) >> 5 | (b[3] << 3));
            this.ECUInstance = (byte)(b[4] & 0x7);
            this.FunctionInstance = (byte)((b[4] & 0xf8) >> 3);
            this.Function = (byte)b[5];
            // Bit 0 of byte 6 is dropped here and written as 0 by ToByteArr.
            this.VehicleSystem = (byte)((b[6] & 0xfe) >> 1);
            this.VehicleSystemInstance = (byte)(b[7] & 0xf);
            // Shift binds tighter than &, so the mask is 0x70, which keeps bits 4 to 6 as a 3-bit
            // value.
            this.IndustryGroup = (byte)((b[7] & 0x7 << 4) >> 4);
            this.ArbAddrCapable = (b[7] & 0x80) != 0 ? true : false;      
        }

        /// <summary>
        /// Method to arbitrate this name against another neighboring name based on the
        /// outlined 8-byte address request procedure. 
        /// </summary>
        /// <param name="n">The neighboring name to arbitrate against.</param>
        /// <returns>True if this name "wins" the arbitration. Returns false otherwise (see above for rules).</returns>
        public bool Arbitrate(J1939Name n)
        {
            // order of dominance (from J1939 standard):
            // arb address cabable
            // industry group
            // vehicle system
            // function
            // function instance
            // ecu instance
            // manufacturer code
            // identity number

            if (n.ArbAddrCapable != this.ArbAddrCapable)
                return (n.ArbAddrCapable);
            else if (n.IndustryGroup != this.IndustryGroup)
                return (this.IndustryGroup < n.IndustryGroup);
            else if (n.VehicleSystemInstance != this.VehicleSystemInstance)
                return (this.VehicleSystemInstance < n.VehicleSystemInstance);
            else if (n.VehicleSystem != this.VehicleSystem)
                return (this.VehicleSystem < n.VehicleSystem);
            else if (n.Function != this.Function)
                return (this.Function < n.Function);
            else if (n.FunctionInstance != this.FunctionInstance)
                return (this.FunctionInstance < n.FunctionInstance);
            else if (n.ECUInstance != this.ECUInstance)
                return (this.ECUInstance < n.ECUInstance);
            else if (n.ManufacturerCode != this.ManufacturerCode)
                return (this.ManufacturerCode < n.ManufacturerCode);
            else if (n.IdentityNumber != this.IdentityNumber)
                return (this.IdentityNumber < n.IdentityNumber);
            else return false;
        }
        
        /// <summary>
        /// Transforms this name into a byte[]
        /// </summary>
        /// <returns>The 8-byte representation of this name.</returns>
        public byte[] ToByteArr()
        {
            // The first three bytes carry IdentityNumber's low 21 bits. The other bytes start at
            // zero so that the ORs below build them cleanly.
            byte[] toRet = new byte[] { (byte)(IdentityNumber & 0xff), (byte)(IdentityNumber >> 8), (byte)((IdentityNumber >> 16) & 0x1f), 0, 0, 0, 0, 0 };
            toRet[2] |= (byte)((ManufacturerCode & 0x7) << 5);
            toRet[3] = (byte)((ManufacturerCode >> 3) & 0xff);
            toRet[4] = (byte)((FunctionInstance << 3) & 0xf8);
            toRet[4] |= (byte)(ECUInstance & 0x7);
            toRet[5] = Function;
            toRet[6] = (byte)((VehicleSystem << 1) & 0xfe);
            toRet[7] = (byte)(VehicleSystemInstance & 0xf);
            toRet[7] |= (byte)((IndustryGroup << 4) & 0x70);
            toRet[7] |= (byte)(ArbAddrCapable ? 0x80 : 0x0);
            return toRet;
        }

        public static J1939Name NewJ1939Name()
        {
            // Uses fixed values for every field, so each call returns an identical name, and two
            // such names arbitrate as equal.
            return new J1939Name() { ArbAddrCapable = false, IndustryGroup = 0, VehicleSystemInstance = 0, VehicleSystem = 0, Function = 129, FunctionInstance = 0, ECUInstance = 0, ManufacturerCode = 64, IdentityNumber = 0x123456 };
        }
    }

}
