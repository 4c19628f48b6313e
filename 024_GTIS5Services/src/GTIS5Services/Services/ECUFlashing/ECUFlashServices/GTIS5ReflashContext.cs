/*
 * Holds the changing state of one reflash run: the download session, ECU memory, ODX data, flash
 * file path and reader, encryption and save-and-restore flags, and size and seek progress. The
 * class is public, but every property is internal, so only this assembly can read or change the
 * state.
 */
using BaseServices.Services.ECUFlashing.Readers;
using GTIS5Services.Models;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices
{
    public class GTIS5ReflashContext
    {
        internal Session CurrentDownloadSession
        {
            get;
            set;
        }
        internal EcuMem CurrentEcuMem
        {
            get;
            set;
        }
        internal ODX CurrentOdxF
        {
            get;
            set;
        }
        internal string CurrentFlashFilePath
        {
            get;
            set;
        }
        internal FlashFile FlashFileReader
        {
            get;
            set;
        }
        internal bool IsSaveAndRestoreSupportedForCurrentSession
        {
            get;
            set;
        }
        internal bool IsHexEncrypted
        {
            get;
            set;
        }
        internal long FlashSize
        {
            get;
            set;
        }
        /// <summary>
        /// No check ties this to FlashSize. Code that updates the context must keep the two values
        /// consistent.
        /// </summary>
        internal long CurrentSeekPosition
        {
            get;
            set;
        }
        internal string CurrentBlockReference
        {
            get;
            set;
        }
    }
}
