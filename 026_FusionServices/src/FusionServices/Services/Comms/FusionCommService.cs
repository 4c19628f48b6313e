/*
 * Opens connections as its base comm service does, but first loads a public key and keeps it for
 * GetPublicKey. The key is loaded again on every OpenConnection call, so each new connection
 * replaces the value held from the previous one.
 */
using CommServices.Services;
using CommServices.Services.Comms;
using Common.Exceptions;
using FusionServices.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;
using System.Net.Http;
using System.Net.NetworkInformation;
using GTIS5Services.Services.Comms;

namespace FusionServices.Services.Comms
{
    public class FusionCommService : GTIS5CommService
    {
        /// <summary>
        /// Holds the value set by the constructor until the first OpenConnection, then whatever
        /// LoadPublicKey returned.
        /// </summary>
        private string _pubKey;

        public FusionCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            _pubKey = string.Empty;
        }

        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            // Stored before the base opens the connection, so any GetPublicKey call made during
            // opening already sees the new key.
            _pubKey = LoadPublicKey();
            return await base.OpenConnection(controller, startTesterPresent, cancellationToken);
        }

        private string LoadPublicKey()
        {
            return "PUBLIC_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Returns the public key loaded when the connection was opened.
        /// </summary>
        /// <returns>Returns the public key as a string.</returns>
        protected override string GetPublicKey()
        {
            return _pubKey;
        }
    }
}
