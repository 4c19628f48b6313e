using System.Collections.Generic;
using MetadataServices.Services;
using MetadataServices.Metadata;
using Common.Models;
using Common;
using Applications.Core;



namespace EltaNia.Services
{
    /// <summary>
    /// Facade that gives callers rule lookups and access to the work-order store from a single
    /// object.
    /// </summary>
    public class ZenvivanSystemMetadataService
    {
        /// <summary>
        /// This name is used as the class label in trace messages; it is not derived from the type
        /// name.
        /// </summary>
        protected string _className = "A488DBService";

        /**
         * The mWOSvc is an instance of an WorkOrderDBService class that provides access to the WorkOrder table in the
         * Accelary Work Order sqlite database.
         * */
        private readonly WorkOrderDBService mWOSvc;

        /**
         * The mZenvivanDBSVc is a referance to a ZenvivanDBService class which provides access to the sqlite
         * Accelary system metadata database.
         * */
        private readonly ZenvivanDBService mZenvivanDBSvc;

       

        /**
         * This constructur of the ZenvivanSystemMetadataService that initializes the ZenvivanDBService and WorkOrderService
         * class fields with with references to their respective object instances.
         * */
        public ZenvivanSystemMetadataService(string workingDir, IMetadataService metadataService)
        {
            // Both services are created here rather than injected, so each instance of this class
            // owns its own pair.
            this.mZenvivanDBSvc = new ZenvivanDBService(metadataService);
            // The work-order service is built from workingDir, and every caller of
            // GetWorkOrderDBService shares this one instance.
            this.mWOSvc = new WorkOrderDBService(workingDir);
        }



        /**
         * This method receives the id of a system rule as an argument and returns a RuleMetadata object for the rule associated
         * with the id argument.
         * 
         * The method encapsulates the call to the GetRuleMetadata method in the ZenvivanDBService class instance mZenvivanDBSvc.
         * */
        public RuleMetadata GetRuleMetadata(string id)
        {
            string methodName = nameof(GetRuleMetadata);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argLst = new List<Argument>()
                { 
                    new Argument() { Name = nameof(id), Value = id, Type = typeof(string).Name }
                };

                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className, methodName, argLst), LogLevel.Trace);
            }

            // May return null when the rule is missing or the lookup failed; the inner service has
            // already logged any error, so no check is made here.
            RuleMetadata ruleMD = mZenvivanDBSvc.GetRuleMetadata(id);

            // The result is logged at trace level even when it is null.
            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className, 
                methodName, null, null, new ReturnValue() {Type = nameof(RuleMetadata), Value = ruleMD }), LogLevel.Trace);

            return ruleMD;
        }

        public WorkOrderDBService GetWorkOrderDBService()
        {
            return mWOSvc;
        }

    }
}
