using System;
using System.Collections.Generic;
using System.IO;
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

        /// <summary>The saved image of a work order, unpacked into a folder of its own for the simulator, which removes
        /// that folder once it has read the image; the archive stays.</summary>
        public string GetImageFilePath(string imageName)
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SCMImage" + Guid.NewGuid().ToString("N"))).FullName, imageName);
            ExtractImage(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files" + "\\" + imageName)?.Save(file);
            return file;
        }
    }
}
