/*
 * Produces a report from a request; the void return carries no result.
 */
using EltaNia.Models.Reports;

namespace EltaNia.Services
{
    public interface IReportGeneratorService
    {
        void Generate(ReportGenerationRequest request);
    }   
}
