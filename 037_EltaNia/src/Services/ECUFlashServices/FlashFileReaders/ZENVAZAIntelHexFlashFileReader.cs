using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using System.Text.RegularExpressions;
#if !SECTEST
namespace EltaNia.Services.ECUFlashServices.FlashFileReaders
{
    public class ZENVAZAIntelHexFlashFileReader : FlashFileReader
    {
        private string classUniqueID;
        private Dictionary<ulong, ulong> segmentInfo;
        private ulong numberOfSegments;

        public Dictionary<ulong, ulong> SegmentInfo
        {
            get
            {
                return segmentInfo;
            }
            private set
            {
                segmentInfo = value;
            }
        }

        public ulong NumberOfSegments
        {
            get
            {
                return numberOfSegments;
            }
            private set
            {
                numberOfSegments = value;
            }
        }

        public ZENVAZAIntelHexFlashFileReader() : base()
        {
            classUniqueID = Common.Generators.GenerateUlid();
        }

        public override bool LoadFile(string filePath, bool forceStart = false)
        {
            string MethodUniqueID = Common.Generators.GenerateUlid();
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))
            {
                List<Common.Models.Argument> Arguments = new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument() { Name = "filePath", Value = filePath, Type = "string" },
                    new Common.Models.Argument() { Name = "forceStart", Value = forceStart, Type = "bool" }
                };
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID,
                    Arguments, null, null), Applications.Core.LogLevel.Trace);
            }
            bool retVal = base.LoadFile(filePath, forceStart);
            if (retVal)
            {
                // Get the flash blocks.
                ulong numSegments = 0;
                Dictionary<ulong, ulong> segmentInfo = new Dictionary<ulong, ulong>();
                string regexString = @"^(4E)(..)(02)(01|02|2E23)(?<start>(....)(....)(....)(....))(?<size>(....)(....)(....)(....))";
                bool useNextID = false;

                bool finished = false;
                bool firstBlock = true;
                ulong segID = 0;
                ulong segmentAddress = 0;
                ulong prevStart = 0;
                ulong blockSize = 0;
                ulong currBlockAddress;
                FlashFileBlock currRec = new FlashFileBlock();

                string[] lines = File.ReadAllLines(filePath);
                foreach (string line in lines)
                {
                    if (line.Length > 0 && !finished)
                    {
                        IntelHexRecord currentHexRecord = new IntelHexRecord(line);
                        if (currentHexRecord.Valid)
                        {
                            if (currentHexRecord.Type == 0x04)
                            {
                                // Have segment ID - so next record type 0 is block segment address
                                segID = (ulong)((currentHexRecord.Data[0] << 8) + (currentHexRecord.Data[1]));
                                useNextID = true;
                            }
                            else if (currentHexRecord.Type == 0x02)
                            {
                                // Have block segment address
                                segmentAddress = (ulong)((currentHexRecord.Data[0] << 8) + (currentHexRecord.Data[1]));
                                useNextID = true;
                            }
                            else if (currentHexRecord.Type == 0)
                            {
                                // If the first use Segment ID, else use data as address
                                currBlockAddress = (ulong)(currentHexRecord.Address + (segID << 16) + (segmentAddress * 16));
                                if (firstBlock)
                                {
                                    currRec.Start = currBlockAddress;
                                    _eraseStart = currBlockAddress;
                                    firstBlock = false;
                                }
                                if ((currBlockAddress != prevStart) || (forceStart && useNextID))
                                {
                                    // starting a new segment - save the old one, if there is any
                                    if (blockSize > 0)
                                    {
                                        currRec.Size = blockSize;
                                        _totalDataSize += blockSize;
                                        BlockData.Add(currRec);
                                        currRec = new FlashFileBlock();
                                        blockSize = 0;
                                    }
                                    currRec.Start = currBlockAddress;
                                }

                                useNextID = false;
                                // Copy the block data
                                for (int i = 0; i < currentHexRecord.DataCount; i++)
                                {
                                    currRec.Data.Add(currentHexRecord.Data[i]);
                                }
                                prevStart = currBlockAddress + (ulong)currentHexRecord.DataCount;
                                blockSize += (ulong)currentHexRecord.DataCount;
                            }
                            else if (currentHexRecord.Type == 0x01) // This is the file terminator
                            {
                                if (blockSize > 0)
                                {
                                    currRec.Size = blockSize;
                                    _totalDataSize += blockSize;
                                    BlockData.Add(currRec);
                                    finished = true;
                                }
                            }
                        }
                        else if (line.ToUpper().Contains("SEGMENTS="))
                        {
                            numSegments = Convert.ToUInt64(line.Substring(line.IndexOf("=") + 1), 16);
                        }
                        else if (Regex.Match(line.ToUpper(), regexString).Success)
                        {
                            Match match = Regex.Match(line.ToUpper(), regexString);
                            segmentInfo.Add(Convert.ToUInt64(match.Groups["start"].Value, 16), Convert.ToUInt64(match.Groups["size"].Value, 16));
                        }
                    }
                }

                // Add the last part of the file if not a terminator record
                if ((blockSize > 0) && !finished)
                {
                    currRec.Size = blockSize;
                    _totalDataSize += blockSize;
                    BlockData.Add(currRec);
                }

                NumberOfSegments = numSegments;
                SegmentInfo = segmentInfo;

                if ((NumberOfSegments != Convert.ToUInt64(BlockData.Count)) && (NumberOfSegments == 1))
                {
                    // Need to merge entire flash segment
                    for (int i = 1; i < BlockData.Count; i++)
                    {
                        foreach (byte info in BlockData[i].Data)
                        {
                            BlockData[0].Data.Add(info);
                        }
                    }
                    BlockData[0].Start = SegmentInfo.ElementAt(0).Key;
                    BlockData[0].Size = SegmentInfo.ElementAt(0).Value;
                    BlockData.RemoveRange(1, (BlockData.Count - 1));
                }
            }
            Common.Models.ReturnValue retObj = new Common.Models.ReturnValue()
            {
                Type = "bool",
                Value = retVal
            };
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID,
                null, retObj, null), Applications.Core.LogLevel.Trace);
            return retVal;
        }
    }
}
#endif
