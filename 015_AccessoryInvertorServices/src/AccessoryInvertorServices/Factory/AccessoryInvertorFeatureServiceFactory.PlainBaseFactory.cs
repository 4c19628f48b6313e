/*
 * Adds no behaviour to BaseFeatureFactory; its constructor only hands the working directory to the
 * base constructor.
 */
using BaseServices.Factory;
using BaseServices.Services;

namespace  AccessoryInvertorServices.Factory
{
    internal class AccessoryInvertorFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AccessoryInvertorFeatureServiceFactory(string workingDir) : base(workingDir) { }
    }
}
