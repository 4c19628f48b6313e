/*
 * Holds a data service given at construction and offers two asynchronous TransferFile overloads
 * that report a bool result. One overload takes a file path; the other takes a file name, a
 * RamBSLRegion and a start address.
 */
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using BraviMex.Models;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine
{
    internal class BLFileTransferHelper
    {
        /// <summary>
        /// Set once in the constructor and kept for the lifetime of the helper.
        /// </summary>
        private readonly IDataService _dataService;
        internal BLFileTransferHelper(IDataService dataService)
        {
            _dataService = dataService;
        }

        async internal Task<bool> TransferFile(string filePath)
        {
            bool isSuccess = false;

            return isSuccess;
        }

        async internal Task<bool> TransferFile(string fileName, RamBSLRegion region, uint startAddress)
        {
            bool isSuccess = false;

            return isSuccess;
        }
    }
}
