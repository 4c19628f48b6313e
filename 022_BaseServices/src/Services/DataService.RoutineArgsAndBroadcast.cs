using System;
using System.Collections.Generic;
using System.Linq;
using MetadataServices;
using Common;
using MetadataServices.Models;
using System.Reflection;
using Common.Models;
using BaseServices.Models;
using System.Runtime.CompilerServices;
using Applications.Core;
namespace BaseServices.Services
{
    ///<summary>
    ///<para>IDataService contains function that support the Get/Set operations for a parameter.</para>
    ///<para>IDataService allow the upper layer to retrieve data from the lower layer without needing to understand</para>
    ///<para>how to interact with the lower layer.</para>
    ///</summary>
    public partial class DataService : IDataService
    {

        /// <summary>Parts of the base date that seconds-since-epoch values count from.</summary>
        private static int baseYear, baseMonth, baseDay, baseHour, baseMinute, baseSecond;

        #region Methods

        /// <summary>
        /// Runs once, before the first use of the type, and sets the static fields to these
        /// starting values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DataService()
        {
            baseYear = 1985;
            baseMonth = 1;
            baseDay = 1;
            baseHour = 0;
            baseMinute = 0;
            baseSecond = 0;
        }

        /// <summary>
        /// Creates an array input argument ParameterValue.
        /// This method handles the creation of array-type routine arguments.
        /// </summary>
        /// <param name="routineArgProperty">The routine argument for the array.</param>
        /// <param name="counter">A reference to the counter for consuming arguments.</param>
        /// <param name="InputData">The list of input values.</param>
        /// <returns>A ParameterValue representing the array input argument.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ParameterValue BuildArrayInputArgParameterValue(RoutineArg routineArgProperty, ref int counter, List<object> InputData)
        {
            // The method name is captured once so that the entry and exit log lines name the same
            // method.
            string MethodBase = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The input arguments are only collected when detail logging is on, so callers pay
            // nothing for it otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAIL_LVL))
            {
                List<Common.Models.Argument> DebugInput = new List<Common.Models.Argument>();
                DebugInput.Add(new Argument() { Name = "routineArgProperty", Value = routineArgProperty, Type = "RoutineArg" });
                DebugInput.Add(new Argument() { Name = "InputData", Value = InputData, Type = "List<object>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, DebugInput, null), LogLevel.DETAIL_LVL);
            }
            // Elements always starts as an empty list. When the argument has no nested
            // definitions, an empty array is returned rather than null.
            ParameterValue inArg = new ParameterValue(null)
            {
                Id = routineArgProperty.Name,
                Type = routineArgProperty.Properties.DataType,
                Elements = new List<ParameterValue>()
            };

            // Process array elements
            if (routineArgProperty.Properties.Args != null && routineArgProperty.Properties.Args.Count > 0)
            {
                // Only the first nested definition is used, and it serves as the template for
                // every element.
                RoutineArg struArgProperty = routineArgProperty.Properties.Args[0];
                // Elements are built until the shared counter reaches the end of InputData. Each
                // nested build moves the shared counter forward, so this loop and the
                // nested builders consume the same input list.
                for (int count = 0; count < InputData.Count && counter < InputData.Count; count++)
                {
                    inArg.Elements.Add(BuildInputArgParameterValue(struArgProperty, ref counter, InputData));
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, null,
                new ReturnValue() { Value = inArg, Type= "ParameterValue" }), LogLevel.DETAIL_LVL);
            return inArg;
        }

        /// <summary>
        /// Creates a structure input argument ParameterValue.
        /// This method handles the creation of structure-type routine arguments by processing nested arguments.
        /// </summary>
        /// <param name="routineArgProperty">The routine argument representing the structure.</param>
        /// <param name="counter">A reference to the counter for consuming arguments.</param>
        /// <param name="InputData">The list of input values.</param>
        /// <returns>A ParameterValue representing the structure input argument.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ParameterValue BuildStructureInputArgParameterValue(RoutineArg routineArgProperty, ref int counter, List<object> InputData)
        {
            string MethodBase = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAIL_LVL))
            {
                List<Common.Models.Argument> DebugInput = new List<Common.Models.Argument>();
                DebugInput.Add(new Argument() { Name = "routineArgProperty", Value = routineArgProperty, Type = "RoutineArg" });
                DebugInput.Add(new Argument() { Name = "InputData", Value = InputData, Type = "List<object>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, DebugInput, null), LogLevel.DETAIL_LVL);
            }
            ParameterValue inArg = new ParameterValue(null)
            {
                Id = routineArgProperty.Name,
                Type = routineArgProperty.Properties.DataType,
                Elements = new List<ParameterValue>()
            };

            // Process each nested argument in the structure.
            if (routineArgProperty.Properties.Args != null && routineArgProperty.Properties.Args.Count > 0)
            {
                // Nested fields are built in definition order, and each one consumes input from
                // the shared counter. The order of InputData therefore has to match the order of
                // the structure's fields.
                foreach (RoutineArg nestedArg in routineArgProperty.Properties.Args)
                {
                    // The same counter is passed by ref, so a nested array or structure leaves it
                    // pointing just past the values it used.
                    inArg.Elements.Add(BuildInputArgParameterValue(nestedArg, ref counter, InputData));
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, null,
                new ReturnValue() { Value = inArg, Type = "ParameterValue" }), LogLevel.DETAIL_LVL);
            return inArg;
        }          

        /// <summary>
        /// Creates a Decimal input argument ParameterValue.
        /// </summary>
        /// <param name="routineArg"></param>
        /// <param name="counter"></param>
        /// <param name="InputData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ParameterValue BuildDecimalInputArgParameterValue(RoutineArg routineArg, ref int counter, List<object> InputData)
        {
            string MethodBase = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAIL_LVL))
            {
                List<Common.Models.Argument> DebugInput = new List<Common.Models.Argument>();
                DebugInput.Add(new Argument() { Name = "routineArg", Value = routineArg, Type = "RoutineArg" });
                DebugInput.Add(new Argument() { Name = "InputData", Value = InputData, Type = "List<object>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, DebugInput, null), LogLevel.DETAIL_LVL);
            }
            long inputargument;
            // Exactly one entry is taken at the counter position. GetRange throws if the counter
            // is at or beyond InputData.Count. The entry is parsed through its string form, so a
            // value that does not parse as a long, such as "1.5" or "abc", gives 0.
            long.TryParse(InputData.GetRange(counter, 1).ToArray()[0].ToString(), out inputargument);
            // The counter is advanced even when parsing fails, so the next argument still reads
            // the next entry.
            counter++;
            ParameterValue decinArg = new ParameterValue(null)
            {
                Id = routineArg.Name,
                Type = routineArg.Properties.DataType,
                Value = inputargument
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, null,
                new ReturnValue() { Value = decinArg, Type = "ParameterValue" }), LogLevel.DETAIL_LVL);
            return decinArg;
        }

        /// <summary>
        /// check precondition for writing.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual ErrorCodes CheckWritePreconditions()
        {
            // The base class imposes no write preconditions. Derived services override this to
            // block writes.
            return ErrorCodes.None;
        }

        /// <summary>
        /// Reads the value of a Broadcast from the tool and/or from a cache.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flags"></param>
        /// <param name="updateCache"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Dictionary<uint, IParameter> ReadBroadcast(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            string MethodBase = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAIL_LVL))
            {
                List<Common.Models.Argument> DebugInput = new List<Common.Models.Argument>();
                DebugInput.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                DebugInput.Add(new Argument() { Name = "flags", Value = flags, Type = "ReadWriteFlags" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, DebugInput, null), LogLevel.DETAIL_LVL);
            }
            try
            {
                string errorMsg = "";
                // A true result means the read is refused. The caller gets an empty dictionary
                // rather than an exception.
                if (CheckReadRules(id, ref errorMsg))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN_LVL, LocationMsgString, _className, MethodBase, null, null), LogLevel.WARN_LVL);
                    return new Dictionary<uint, IParameter>();
                }

                // This is false when ForceReadFromController is set or when no flags are given at
                // all. For example, flags == 0 passes false, and any other flag without
                // ForceReadFromController passes true.
                bool readFromController = !flags.HasFlag(ReadWriteFlags.ForceReadFromController) && flags != 0;
                IDictionary<uint, ParameterValue> params_ = CommService.ReadBroadcast(id, readFromController);

                Dictionary<uint, IParameter> result = new Dictionary<uint, IParameter>();

                // A null result from the communication layer is treated the same as no broadcast
                // values.
                if (params_ != null)
                {
                    foreach (KeyValuePair<uint, ParameterValue> parampair in params_)
                    {
                        // Properties are looked up by id once per entry. Every entry shares the
                        // same id (and so one cached parameter, which updateCache refreshes); each
                        // unit gets its own parameter, so one unit's value does not overwrite another's.
                        BuildAndUpdateCachedParameter(GetProperties(id), parampair.Value, updateCache);
                        IParameter param = BuildDisposableParameter(GetProperties(id), parampair.Value);
                        // Keys are copied from the communication layer's result, so the result has
                        // the same keys.
                        result[parampair.Key] = param;
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAIL_LVL, LocationMsgString, _className, MethodBase, null, null), LogLevel.DETAIL_LVL);

                return result;
            }
            catch (Exception e)
            {
                // Any failure is logged as a warning and yields an empty dictionary. Callers
                // cannot tell a failure apart from a broadcast that had no values.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN_LVL, LocationMsgString, _className, MethodBase, null, null, e), LogLevel.WARN_LVL);
                return new Dictionary<uint, IParameter>();
            }
        }
        #endregion
    }

}
