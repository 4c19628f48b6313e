/*
 * Exposes product and diagnostic-session metadata by passing each call straight to a database
 * service built from the given working directory. Each public method logs its entry at TRACE
 * level, makes one call to that service, logs the result at TRACE level and returns it. The update
 * method logs its entry and exit without a return value. The only state is the class name used in
 * logging and the single database service shared by all calls.
 */
using MetadataServices.Services;
using System.Collections.Generic;

namespace MetadataServices.Metadata
{
    public class ApplicationMetadataService : IApplicationMetadataService
    {
        /// <summary>
        /// Set from the runtime type, so a subclass would log under its own name rather than this
        /// class name.
        /// </summary>
        private readonly string NAME;
        private readonly ZenvivanDBService Database;

        public ApplicationMetadataService(string workingDir)
        {
            NAME = this.GetType().Name;
            // The working directory is used only to construct the database service, once per
            // instance.
            Database = new ZenvivanDBService(workingDir);
        }

        public List<string> GetSupportedProductCategories()
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.TRACE);

            List<string> ret = Database.GetSupportedProductCategories();

            // The type label is a hand-written string and does not follow the real return type on
            // its own, so it must be edited if the return type changes.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD(), null, new Common.Models.ReturnValue { Type = "List<string>", Value = ret }), Applications.Core.LogLevel.TRACE);

            return ret;
        }

        public List<Models.SupportedProductProperties> GetSupportedProducts()
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.TRACE);

            List<Models.SupportedProductProperties> ret = Database.GetSupportedProducts();

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD(), null, new Common.Models.ReturnValue { Type = "List<SupportedProductProperties>", Value = ret }), Applications.Core.LogLevel.TRACE);

            return ret;
        }

        public List<string> GetDiagSessionOTAParameters()
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.TRACE);

            List<string> ret = Database.GetDiagSessionOTAParameters();

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD(), null, new Common.Models.ReturnValue { Type = "List<string>", Value = ret }), Applications.Core.LogLevel.TRACE);

            return ret;
        }

        public void UpdateDiagSessionOTAParameters(List<string> parameters)
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.TRACE);

            // The list is passed through unchanged; any handling of empty or null input is left to
            // the database service.
            Database.UpdateDiagSessionOTAParameters(parameters);

            // This exit log carries no return value because the method returns nothing.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.TRACE);
        }
    }
}
