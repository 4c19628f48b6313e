using EltaNia.Models.Reports;
using ClosedXML.Excel;
using Common.Models;
using System;
using System.Linq;

namespace EltaNia.Services
{
    /// <summary>
    /// Concrete class to generate DTC Excel Report
    /// </summary>
    internal class DTCExcelReportGeneratorService : ExcelReportGeneratorService
    {
        public DTCExcelReportGeneratorService(EltaNia.Models.Reports.ReportGenerationRequest request, MetadataServices.Metadata.ITranslationMetadataService translationMetadataService) : base(request.Data, translationMetadataService) { }

        /// <summary>
        /// Overrides Generate() method of base class
        /// To Generate DTC Excel report
        /// </summary>
        /// <param name="request"></param>
        public override void Generate(ReportGenerationRequest request)
        {
            // A missing request or an empty table list creates no file and gives no error.
            if (request == null || request.Tables == null || request.Tables.Count <= 0)
            {
                return;
            }

            // Only the first table is written; any other tables in the request are ignored.
            var dt = request.Tables[0].Table;

            PrintExcel(dt, request.OutputPath);
        }
    }
}
