/*
 * Event data that tells subscribers which security domain was updated, so they can react to that
 * one domain.
 */
using System;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.MLS
{
    public class MLSDomainUpdatedEventArg : EventArgs
    {
        private Common.SecurityDomain updatedPasswordType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MLSDomainUpdatedEventArg(Common.SecurityDomain updatedPasswordType)
        {
            UpdatedPasswordType = updatedPasswordType;
        }

        public Common.SecurityDomain UpdatedPasswordType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return updatedPasswordType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The setter is public, so a handler can change the domain that handlers running
                // after it see on the same instance.
                updatedPasswordType = value;
            }
        }
    }
}
