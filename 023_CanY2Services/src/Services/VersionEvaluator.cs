/*
 * Produces a parameter value by reading several other parameters through the CAN Y2 comm service
 * and joining their values with dots. It acts only when both the properties and the comm service
 * are the CAN Y2 subtypes. In every other case Evaluate returns null.
 */
#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using CommServices.Helper.ExpressionEvaluator;
using CommServices.Services.Comms;
using MetadataServices.Models;
using CanY2Services.Models;
using CanY2Services.Services.Comms;

#endregion

namespace CanY2Services.Services
{
    /// <summary>
    /// Overridden Evaluator to interrogate CanY2ParameterProperties.
    /// </summary>
    /// <seealso cref="CommServices.Helper.ExpressionEvaluator.ICustomEvaluator" />
    public class VersionEvaluator : ICustomEvaluator
    {
        #region Members

        /// <summary>
        /// the class name
        /// </summary>
        protected string _className;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="VersionEvaluator"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VersionEvaluator()
        {
            _className = GetType().FullName;
        }

        /// <summary>
        /// Evaluates an expression.
        /// </summary>
        /// <param name="properties">the properties of the parameter</param>
        /// <param name="commService">the comm service</param>
        /// <returns>
        /// A value containing the evaluated value.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterValue Evaluate(ParameterProperties properties, ICommService commService)
        {
            var methodName = "Evaluate";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument>() { new Argument { Name = "properties", Value = properties, Type = "ParameterProperties*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, _className, methodName, methodArgs));
            }

            ParameterValue value = null;
            // Both casts use as, so a mismatched type gives null instead of an exception, and the
            // method then returns null.
            var canY2Properties = properties as CanY2ParameterProperties;
            if (canY2Properties != null)
            {
                var canY2CommService = commService as CanY2CommService;
                if (canY2CommService != null)
                {
                    // A read expression without a custom evaluator is rejected with error code 1
                    // before any parameter is read.
                    if (canY2Properties.ReadExp.CustomEvaluator == null)
                    {
                        throw new DiagnosticException { ErrorCode = 1 };
                    }

                    var param = new StringBuilder();

                    // Each pair's value is the id of a parameter to read. The results are joined
                    // in enumeration order with dots, so reads of 2, 5 and 1 give "2.5.1". With no
                    // pairs, the text stays empty.
                    foreach (var ePair in canY2Properties.ReadExp.ExpParameters)
                    {
                        var id = ePair.Value;
                        var result = canY2CommService.Read(id, true);
                        if (param.Length > 0)
                        {
                            param.Append(".");
                        }
                        param.Append(result.Value);
                    }

                    // The builder itself is passed as the value, together with the id and data
                    // type of the parameter being evaluated.
                    value = new ParameterValue(properties.Id, properties.DataType, param);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, _className, methodName, returnValue: new ReturnValue() { Type = "ParameterValue", Value = value }));
            return value;
        }
    }
}
