using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using LogLevel = Applications.Core.LogLevel;

namespace EltaNia.Services.ECUFlashServices.FlashFileReaders
{
#if !SECTEST
	public class TELMERIOFlashFileReader : FlashFileReader
	{
		private string productId;
		// Class Log details
		private string classUniqueID;

		//<ProductID>S01</ProductID>
		public string ProductId
		{
			get
			{
				return productId;
			}
		}

		public TELMERIOFlashFileReader()
		{
			classUniqueID = Common.Generators.GenerateUlid();
			productId = string.Empty;
		}

		public override bool LoadFile(string filePath, bool forceStart = false)
		{
			string MethodUniqueID = Common.Generators.GenerateUlid();
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
			{
				List<Argument> Arguments = new List<Argument>()
				{
					new Argument() { Name = "filePath", Value = filePath, Type = "string" },
					new Argument() { Name = "forceStart", Value = forceStart, Type = "bool" }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID,
					Arguments, null, null), LogLevel.Trace);
			}
			bool retVal = base.LoadFile(filePath, forceStart);
			if (retVal)
			{
				// Get the flash blocks and index table.
				bool useNextID = false;
				bool finished = false;
				bool firstBlock = true;
				ulong segID = 0;
				ulong segmentAddress = 0;
				ulong prevStart = 0;
				ulong blockSize = 0;
				ulong currBlockAddress; ;
				FlashFileBlock currRec = new FlashFileBlock();

				string[] lines = File.ReadAllLines(filePath);
				foreach (string line in lines)
				{
					if (line.Length > 0 && !finished)
					{
						// We are expecting lines in the file to be either Intel Hex or 2 other tags
						if (line[0] != ':')
						{
							// 1st Tag - Bootloader Index Table Address
							if (line.Contains("TargetAdd"))
							{
								string[] splits = line.Split('<', '>');
								int i = 0;
								while ((i < splits.Length) && (splits[i] != "TargetAdd"))
								{
									i++;
								}
								if (i < splits.Length)
								{
									try
									{
										_indexTableAddress = (ulong)Convert.ToUInt32(splits[i + 1], 16);
									}
									catch
									{
										_indexTableAddress = 0;
									}
								}
							}
							// 2nd Tag - Product ID
							if (line.Contains("ProductID"))
							{
								string[] splits = line.Split('<', '>');
								int i = 0;
								while ((i < splits.Length) && (splits[i] != "ProductID"))
								{
									i++;
								}
								if (i < splits.Length)
								{
									try
									{
										productId = splits[i + 1];
									}
									catch
									{
										productId = string.Empty;
									}
								}
							}
						}
						else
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
											_eraseSize = currRec.Start;
											_eraseSize += blockSize;
											_eraseSize -= EraseStart;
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
										_eraseSize = currRec.Start;
										_eraseSize += blockSize;
										_eraseSize -= EraseStart;
										finished = true;
									}
								}
								else
								{
									//Other record types unsupported in this reader
								}
							}
						}
					}
				}

				// Add the last part of the file if not a terminator record
				if ((blockSize > 0) && !finished)
				{
					currRec.Size = blockSize;
					_totalDataSize += blockSize;
					BlockData.Add(currRec);
					_eraseSize = currRec.Start;
					_eraseSize += blockSize;
					_eraseSize -= EraseStart;
				}

			}
			ReturnValue retObj = new ReturnValue()
			{
				Type = "bool",
				Value = retVal
			};
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID,
				null, retObj, null), LogLevel.Trace);
			return retVal;
		}

		public int[] GetFlashBlockOrder()
		{
			string MethodUniqueID = Common.Generators.GenerateUlid();
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID), LogLevel.Trace);
			}
			int[] orderIdx = new int[4];

			// Prepopulate with default entries
			for (int i = 0; i < 4; i++)
			{
				orderIdx[i] = 0;
			}

			for (int i = 0; i < BlockData.Count; i++)
			{
				if ((_indexTableAddress >= BlockData[i].Start) && (_indexTableAddress < (BlockData[i].Start + BlockData[i].Size)))
				{
					int address = (int)(_indexTableAddress - BlockData[i].Start);
					// appDataStartAddress
					address = (int)((((((((ulong)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3]) * 8 + 4 + _indexTableAddress - BlockData[i].Start);

					address = (int)((((((((ulong)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3]) - BlockData[i].Start);
					// Get the FW Size - 4 bytes
					address += 8;
					// Get the first item in the table
					UInt32 firstItemInTable = ((((((uint)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3];
					address += 4;
					UInt32 secondItemInTable = ((((((uint)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3];
					address += 4;
					UInt32 thirdItemInTable = ((((((uint)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3];
					address += 4;
					UInt32 fourthItemInTable = ((((((uint)BlockData[i].Data[address] << 8) + BlockData[i].Data[address + 1]) << 8) + BlockData[i].Data[address + 2]) << 8) + BlockData[i].Data[address + 3];

					for (int j = 0; j < BlockData.Count; j++)
					{
						if (firstItemInTable == BlockData[j].Start)
						{
							orderIdx[0] = j;
						}
						if (secondItemInTable == BlockData[j].Start)
						{
							orderIdx[1] = j;
						}
						if (thirdItemInTable == BlockData[j].Start)
						{
							orderIdx[2] = j;
						}
						if (fourthItemInTable == BlockData[j].Start)
						{
							orderIdx[3] = j;
						}
					}
					break;
				}
			}
			ReturnValue retObj = new ReturnValue()
			{
				Type = "int[]",
				Value = orderIdx
			};
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, GetType().Name, classUniqueID, MethodUniqueID,
				null, retObj, null), LogLevel.Trace);
			return orderIdx;
		}
	}
#endif
}
