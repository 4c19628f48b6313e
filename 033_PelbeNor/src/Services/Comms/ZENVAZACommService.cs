/*
 * Adapts the inherited UDS security-access handshake for one product family. CalculateKey turns
 * the requested access level into the integer that the base key calculation takes. GetPublicKey
 * picks which configured public key is used, based on the controller's default system product ID.
 * Both methods are overrides, so the base class decides when they run. GetPublicKey reads the
 * inherited _controller and _commsConfigurations fields, and entry and exit of each override are
 * traced through the shared MsgLogger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EltaNia.Services.Comms;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Applications.Core;

namespace PelbeNor.Services.Comms
{
    public class ZENVAZACommService : AcceleraUDSCommsService
    {
        /// <summary>
        /// Class name written into each trace message; assigned once in the constructor.
        /// </summary>
        private string _className;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZENVAZACommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            _className = "ZENVAZACommService";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string methodName = "protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)";
            // The argument list is built only when trace logging is on; the seed is left out of
            // the logged arguments.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = "accessLevel", Value = accessLevel, Type = "SecurityAccessLevel" });
                inputArgs.Add(new Argument { Name = "publicKey", Value = publicKey, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Enter", _className, methodName, inputArgs, null, null), LogLevel.L6_TRACE);
            }
            // Only EngineeringLevel maps to 1 and every other level maps to 0, so EngineeringLevel
            // with seed S calls base.CalculateKey(1, publicKey, S).
            int accessLevelPassed = accessLevel == SecurityAccessLevel.EngineeringLevel ? 1 : 0;
            byte[] calculatedKeys = base.CalculateKey(accessLevelPassed, publicKey, seed);

            // The exit trace records the computed key bytes.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Exit", _className, methodName, null, new ReturnValue { Type = "byte[]", Value = calculatedKeys }, null), LogLevel.L6_TRACE);

            return calculatedKeys;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetPublicKey()
        {
            string methodName = "protected override string GetPublicKey()";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Enter", _className, methodName, null, null, null), LogLevel.L6_TRACE);

            string publicKey = "";

            // With no default product ID set, the switch is skipped and the method returns its
            // initial value without reading any configuration.
            if (!string.IsNullOrEmpty(_controller.DefaultSystemProductId))
            {
                // The first two product IDs read PublicKeyRSA and the next two read
                // PublicKeyExtra1; any other non-empty ID is logged and thrown as an
                // ArgumentException.
                switch (_controller.DefaultSystemProductId)
                {
                    case "SEICAIIIMpENGLSFPKG":
                        publicKey = getPublicKeyFromConfigs();
                        break;
                    case "SEC2ENG2016":
                        publicKey = getPublicKeyFromConfigs();
                        break;
                    case "SEIC2MANAGE":
                    case "SEIC2FLSH2016":
                        publicKey = getPublicKeyFromConfigs2();
                        break;
                    default:
                        ArgumentException ae = new ArgumentException("");
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Exception", _className, methodName, null, null, ae), LogLevel.L6_TRACE);
                        throw ae;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Exit", _className, methodName, null, new ReturnValue { Type = "string", Value = publicKey }, null), LogLevel.L6_TRACE);

            return publicKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getPublicKeyFromConfigs()
        {
            // Uses the first SecurityAccess configuration entry. A null configuration list, a
            // missing entry or a non-string value all fall back to an empty string.
            return _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.SecurityAccess)?.ConfigurationValues["PublicKeyRSA"] as string ?? "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getPublicKeyFromConfigs2()
        {
            // Same lookup as getPublicKeyFromConfigs, but it reads PublicKeyExtra1 from that
            // SecurityAccess entry.
            return _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.SecurityAccess)?.ConfigurationValues["PublicKeyExtra1"] as string ?? "";
        }
    }
}
