using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.Readers
{
    /// <summary>
    /// This class defines a base class for various flash readers that can read ECU flash packages. The Abstract members are used to define the API 
    /// </summary>
    public abstract class FlashPackageReader
    {
        private List<string> mFilesInFlashPackage;

        public List<string> FilesInFlashPackage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFilesInFlashPackage; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mFilesInFlashPackage = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected FlashPackageReader(List<string> filesInFlashPackage)
        {
            // A null list becomes an empty one, so FilesInFlashPackage is never null.
            FilesInFlashPackage = filesInFlashPackage ?? new List<string>();
        }

        public abstract IFlashPackageData ReadPackage();
    }
}
