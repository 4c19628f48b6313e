/*
 * Holds one WorkOrderDBService created from the directory given to the constructor, and returns
 * that same instance on every GetWorkOrderDBService call. ELFA3SystemService builds it for "3.1"
 * controllers and passes its baseDir as workingDir. The constructor logs its entry only when debug
 * logging is on, while the getter writes its entry and exit lines without that check.
 */
using MetadataServices.Services;

namespace ELFA3Services.Services
{
    class ELFA3_V3_1SystemMetadataService
    {
        protected string _className;

        /// <summary>
        /// Created once in the constructor and never replaced, so every caller shares this
        /// instance.
        /// </summary>
        private readonly WorkOrderDBService _workOrderDBService;

        public ELFA3_V3_1SystemMetadataService(string workingDir, MetadataServices.Metadata.IMetadataService metadataService)
        {
            var methodName = " ";
            _className = " ";

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var argList = new System.Collections.Generic.List<Common.Models.Argument>();
                argList.Add(new Common.Models.Argument() { Name = "workingDir", Value = workingDir, Type = "String" });

                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Entering ", _className, methodName, argList), Applications.Core.LogLevel.DEBUG);
            }

            _workOrderDBService = new WorkOrderDBService(workingDir);

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Exiting ", _className, methodName), Applications.Core.LogLevel.DEBUG);
        }

        /// <summary>
        /// Does no work besides logging and returns the instance made at construction.
        /// </summary>
        public WorkOrderDBService GetWorkOrderDBService()
        {
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Entering ", _className, methodName), Applications.Core.LogLevel.DEBUG);
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Exiting ", _className, methodName), Applications.Core.LogLevel.DEBUG);


            return _workOrderDBService;
        }
    }
}
