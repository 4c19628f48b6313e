using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Common;
using EltaNia.Models.Workorder;
using EltaNia.Models.Workorder.Image;

namespace EltaNia.Services
{
    /// <summary>
    /// The image services of a work order: the archive work (import, export, creation) stands in
    /// ImageHelper.cs; these are the members IImageServices adds.
    /// </summary>
    public partial class ImageServices : IImageServices
    {
        event EventHandler<ISCMImageCreationEventArgs> IImageServices.ImageCreationStatus
        {
            add { ImageCreationStatus += value; }
            remove { ImageCreationStatus -= value; }
        }

        public void CreateSCMImage(ImageData imageData, ImageInputArguments imageInputArguments, CancellationToken token)
            => CreateImage(imageData, imageInputArguments, token);

        ErrorCodes IImageServices.ExportImage(ExportImageInputArguments exportImageInputArguments) => ExportImage(exportImageInputArguments);

        ErrorCodes IImageServices.ImportImage(string sourceFilePath, string destinationFilePath) => ImportImage(sourceFilePath, destinationFilePath);

        /// <summary>
        /// The nodes of the image archive that the paths name, keyed by path; a path the image does
        /// not hold, or an archive that does not open, gives no entry.
        /// </summary>
        public Dictionary<string, XmlNode> GetImageNodesData(string filePath, List<string> nodeNames)
        {
            var nodes = new Dictionary<string, XmlNode>();
            XmlDocument image = ExtractImage(filePath);
            foreach (var name in nodeNames)
            {
                XmlNode node = image?.SelectSingleNode(name) ?? image?.SelectSingleNode("//" + name);
                if (node != null)
                {
                    nodes[name] = node;
                }
            }
            return nodes;
        }

        /// <summary>Where a work-order image is kept: the path the work order service writes it to.</summary>
        public string GetImageFilePath(string imageName)
            => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + imageName;
    }
}
