/*
 * Turns the RP1210C adapters reported by a shared explorer singleton into vehicle communication
 * interfaces. The constructor points that singleton at an RP1210Files directory under the working
 * directory and initializes it. Load then builds one interface per vendor adapter. Unload tears
 * the singleton down, so the constructor must run before either call.
 */
using Applications.Core;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using Diagnostics.Communications;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CommServices.Services.VCIs.RP1210c
{
    #region IVCIDriverLoader Implementation

    internal class RP1210cDriverLoader : IVCIDriverLoader
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod here reports the
        /// constructor, and that name, after RemoveMemberPrefix, tags every log line of this class.
        /// </summary>
        private readonly String tagName = Utilities.RemoveMemberPrefix(MethodBase.GetCurrentMethod().Name);

        /// <summary>
        /// workingDir is joined with no separator, so it must already end in one: "work\" gives
        /// "work\RP1210Files", but "work" gives "workRP1210Files".
        /// </summary>
        internal RP1210cDriverLoader(String workingDir)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            // The argument list is built only when Info logging is enabled; the return entry below
            // is written either way.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = nameof(workingDir), Value = workingDir, Type = nameof(String) });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogFunctionTag, this.tagName, methodName, arguments), LogLevel.Info);
            }


            var ctx = new RP1210ExplorerInitializationContextWrapper();
            ctx.AddOrUpdateProperty("RP1210Directory", workingDir + "RP1210Files");

            RP1210ExplorerWrapper.Instance.Initialize(ctx);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogReturn, this.tagName, methodName), LogLevel.Info);
        }

        public VCIDriverType DriverType => VCIDriverType.RP1210C;

        public void Unload()
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogFunctionTag, this.tagName, methodName), LogLevel.Info);

            RP1210ExplorerWrapper.Instance.Teardown();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogReturn, this.tagName, methodName), LogLevel.Info);
        }

        public List<IVehicleCommunicationInterface> Load()
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Constants.LogFunctionTag, this.tagName, methodName), LogLevel.Info);

            var returnValue = new List<IVehicleCommunicationInterface>();

            // GetVendors is called outside the try, so an exception from it reaches the caller
            // instead of being logged here.
            List<Vendor> vendors = RP1210ExplorerWrapper.Instance.GetVendors();
            try
            {
                // Each adapter of each vendor becomes one interface, and a vendor with no adapters
                // adds nothing. A null or empty vendor list leaves the result empty and logs an
                // error.
                if (vendors is object && vendors.Count > 0)
                {
                    foreach (Vendor vendor in vendors)
                    {
                        foreach (RP1210AdapterInfo adapter in vendor.Adapters)
                        {
                            var vci = new RP1210cVehicleCommunicationInterface(vendor, adapter);
                            returnValue.Add(vci);
                        }
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LogReturn, this.tagName, methodName, null, Conversions.BuildReturnValue(Constants.Result, returnValue.GetType(), returnValue)), LogLevel.Error);
                }
            }
            catch (Exception exc)
            {
                // An exception part-way keeps the interfaces already added, so the caller can get
                // a partial list, but never null.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LogError, this.tagName, methodName, null, null, exc), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Constants.LogReturn, this.tagName, methodName, null, Conversions.BuildReturnValue(Constants.Result, returnValue.GetType(), returnValue)), LogLevel.Error);
            return returnValue;
        }
    }

    #endregion
}
