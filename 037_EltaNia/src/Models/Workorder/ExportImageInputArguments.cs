/*
 * Holds a source path, a destination path and exported node content as plain settable strings.
 */
namespace EltaNia.Models.Workorder
{
    public class ExportImageInputArguments
    {
        public string FilePathToExport {get; set;}
        public string DestinationFilePath { get; set; }
        public string ExportedImageNodeContent { get; set; }
    }
}
