/*
 * Computes a key from a seed by calling a function exported by a native library found at a
 * configured path. ConvertSeedToKey logs its arguments on entry when detailed logging is enabled.
 * It then allocates a key buffer of seedlength bytes and loads the library. It resolves the export
 * named by a constant and wraps that export in the Cdecl delegate declared below. It calls the
 * delegate and reads success from the key size the native code reports. A missing library file,
 * any caught exception or a reported size of zero makes it return false.
 */
using EltaNia.Models;
using Common;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EltaNia.Helper
{
    internal class SolmezaSecurityHelper
    {
        #region private      
        /// <summary>
        /// Module name passed into the entry, exception and exit log messages built in this class.
        /// </summary>
        private string mModuleName = "SolmezaSecurityHelper";
        #endregion

        #region Internal Functions
        /// <summary>
        /// Returns the key using seed and DLL.
        /// </summary>
        internal bool ConvertSeedToKey(byte[] seed, ushort seedlength, out byte[] key, ushort securityLevel)
        {
            string methodName = "ConvertSeedToKey";
            // The argument list is built only when detailed logging is enabled, so no allocation
            // happens otherwise.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Detailed))
            {
                var arguments = new System.Collections.Generic.List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name=ConstantsLocal.ARGUMENT_SEED,
                        Value= seed,
                        Type= ConstantsLocal.BYTE_DATA_TYPE
                    },
                    new Common.Models.Argument()
                    {
                        Name=ConstantsLocal.ARGUMENT_SEEDLENGTH,
                        Value= seedlength,
                        Type= ConstantsLocal.USHORT_DATA_TYPE
                    },
                    new Common.Models.Argument()
                    {
                        Name=ConstantsLocal.ARGUMENT_SECURITY_LEVEL,
                        Value= securityLevel,
                        Type= ConstantsLocal.USHORT_DATA_TYPE
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Detailed, ConstantsLocal.LOG_MSG_METHOD_ENTRY, mModuleName, methodName, arguments), Applications.Core.LogLevel.Detailed);
            }
            bool retval = false;
            // Assigned before the try so the out parameter has a value on every path, including a
            // missing file and a caught exception. Its length comes from seedlength, not from
            // seed.Length.
            key = new byte[seedlength];

            try
            {
                string pathToSecurity = ConstantsLocal.ALGORITHM_DLL_PATH;

                //Zeroing the key array.
                for (int i = 0; i < seedlength; i++)
                {
                    key[i] = 0;
                }

                // When the file is absent, the native call is skipped and the method returns false
                // with an all-zero key.
                if (File.Exists(pathToSecurity))
                {
                    // A single zero byte is passed as the Variant argument.
                    byte[] OutputMaskByteArray = { 0x00 };
                    ushort ActiveKeySize;

                    IntPtr pDLL = NativeMethods.LoadLibrary(pathToSecurity);
                    // If the export is not found, this returns IntPtr.Zero, and
                    // GetDelegateForFunctionPointer then throws into the catch below.
                    IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDLL, ConstantsLocal.METHOD_NAME_VECTOR_SEED2KEY);
                    VectorSeed2Key seedToKey = (VectorSeed2Key)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(VectorSeed2Key));
                    // Key and MaxKeySize are both sized by seedlength, so the buffer length and
                    // the stated maximum agree.
                    seedToKey(seed,
                                seedlength,
                                securityLevel,
                                OutputMaskByteArray,
                                key,
                                seedlength,
                                out ActiveKeySize);

                    // Methods used to pick up Success here is by
                    // check of ActiveKeySize -- if 0, the exchange failed
                    if (ActiveKeySize != 0)
                    {
                        // Any nonzero reported size counts as success; for example, ActiveKeySize
                        // 4 gives true.
                        retval = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, ConstantsLocal.LOG_MSG_EXCEPTION, mModuleName, methodName, exception: ex), Applications.Core.LogLevel.Error);
            }

            // Unlike the entry log, this exit message is not guarded by CanLogMsg and is written
            // on every path.
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Detailed, ConstantsLocal.LOG_MSG_METHOD_EXIT, mModuleName, methodName, returnValue: new Common.Models.ReturnValue() { Type = ConstantsLocal.BOOL_DATA_TYPE, Value = retval }), Applications.Core.LogLevel.Detailed);
            return retval;
        }
        #endregion

        #region Imports    
        /// <summary>
        /// Must match the native export's parameter order and cdecl convention. ActKeySize receives
        /// the key length actually produced.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VectorSeed2Key(byte[] Seed,
                                            ushort SeedSize,
                                            ushort SecurityLevel,
                                            byte[] Variant,
                                            byte[] Key,
                                            ushort MaxKeySize,
                                            out ushort ActKeySize);
        #endregion
    }
}
