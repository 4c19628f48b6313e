/*
 * Joins the parameter's read values into one string separated by Constants.DotSeparator, reading
 * every expression parameter through the comm service in a single call. A null properties gives a
 * null result. A read expression with no custom evaluator throws a DiagnosticException with
 * InvalidParameterId.
 */
using Common.Exceptions;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Models;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace CommServices.Helper.ExpressionEvaluator
{
    public class VersionEvaluator : ICustomEvaluator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterValue Evaluate(ParameterProperties properties, ICommService commService)
        {
            ParameterValue parameterValue = null;
            if (properties != null)
            {
                if (properties.ReadExp.CustomEvaluator != null)
                {
                    StringBuilder strValue = new StringBuilder();
                    var lstParameter = properties.ReadExp.ExpParameters.Values.ToList();
                    // The parts of the string come in the order in which ExpParameters.Values
                    // enumerates, and each part matches one read value.
                    var lstValue = commService.Read(lstParameter);
                    for (int i = 0; i < lstValue.Count; i++)
                    {
                        // The separator goes only between values, so reads 1, 2 and 5 give 1,
                        // separator, 2, separator, 5, with none at either end.
                        if (strValue.Length > 0)
                        {
                            strValue.Append(Constants.DotSeparator);
                        }

                        strValue.Append(lstValue[i].Value);
                    }

                    parameterValue = new ParameterValue(properties.Id, properties.DataType, strValue.ToString(), null);
                }
                else
                {
                    throw new DiagnosticException()
                    {
                        ErrorCode = ErrorCodeType.InvalidParameterId
                    };
                }
            }

            return parameterValue;
        }
    }
}
