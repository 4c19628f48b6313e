/*
 * Extends the feature model with two progress message slots, StatusUpdate and ProgressUpdate,
 * which callers assign and read.
 */
using Applications.Core.DataModel;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EBLUpdateFeature : BP74EFeature
    {
        public BP74EBLUpdateFeature() { }

        /// <summary>
        /// Plain field-backed property: setting it does not go through SetPropertyValue, and it
        /// starts as null.
        /// </summary>
        private ProgressMessage mStatusUpdate = default(ProgressMessage);
        public ProgressMessage StatusUpdate
        {
            get { return mStatusUpdate; }
            set { mStatusUpdate = value; }
        }

        private ProgressMessage mProgressUpdate = default(ProgressMessage);
        public ProgressMessage ProgressUpdate
        {
            get { return mProgressUpdate; }
            set { mProgressUpdate = value; }
        }

    }
}
