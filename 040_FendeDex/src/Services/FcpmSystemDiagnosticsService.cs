/*
 * Forwards a set of named numeric values to the radio as periodic messages through the data
 * service, which it casts to GalrotecDataService on each send, so any other IDataService throws
 * InvalidCastException. The constructor stores featureId in _featureType and sets the className
 * field that WriteParameter uses for its trace entries. WriteParameter converts each value to
 * double and sends one periodic message per dictionary entry, with no error handling of its own.
 */
namespace FendeDex.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Timers;
    using Applications.Core;
    using FendeDex.Services.Feature;
    using BaseServices.Extensions;
    using BaseServices.Models;
    using BaseServices.Services;
    using Common;
    using Common.Models;
    using MetadataServices.Metadata;
    using Models;
    using Newtonsoft.Json;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// An FcpmSystemDiagnosticsService instance implementing IFcpmSystemDiagnosticsService.
    /// </summary>
    public class FcpmSystemDiagnosticsService : GalrotecFeatureService, IFcpmSystemDiagnosticsService
    {
        /// <summary>
        /// The class name.
        /// </summary>
        private string className;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FcpmSystemDiagnosticsService"/> class.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public FcpmSystemDiagnosticsService(string featureId, IDataService dataService, IMetadataService metadataService):base(featureId, dataService, metadataService) 
        {GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.hCF4ZAVzIPRci();className=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1374);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1374);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 768), Value = featureId, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 440) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 790), Value = dataService, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 816) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 844), Value = metadataService, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 878) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), className, methodName, logArguments), Applications.Core.LogLevel.Trace);} _featureType=featureId;
            // Unlike the entry trace, which is guarded by CanLogMsg, the exit message is built and
            // written on every call.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), className, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Sends the parameter values as periodic messages.
        /// </summary>
        /// <param name="values">The values.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void WriteParameter(Dictionary<string, object> values) 
        {string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1434);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 222), Value = values, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 238) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), className, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // An empty dictionary sends nothing; a null one throws NullReferenceException here,
            // and nothing in this method catches it.
            if (values.Count >= 1)
            {
                foreach (var item in values)
                {
                    ((GalrotecDataService)this._dataService).SendPeriodicMessage(item.Key, Convert.ToDouble(item.Value));
                }
            } 
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), className, methodName, null), Applications.Core.LogLevel.Trace);}
    }
}
