using BaseServices.Services;
using BaseServices.Services.Connection;
using Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvsaNia.Services.Interfaces
{
        /// <summary>
        /// Nested one level deeper than its namespace's other members; the indentation has no
        /// effect.
        /// </summary>
        internal interface IFeatueProvider
        {
            // Identify the supported feature based on the controler 
            List<SupportedFeature> GetSupportedFeature();

            //Gets the feature service from featureactivator check current intailization and activate the required feture 
            IFeatureService GetFeatureService(string featureID);
        }

}
