// Stand-in for the maker's licensing API (Dorvodor.Registration.Api), which is not here: no licence server is reached and every registration or release is refused.
using System;

namespace Dorvodor.Registration.Api
{
    public static class RegistrationAccess
    {
        public const string RefusedMessage = "The licence server refused the request (stand-in licensing API).";

        /// <summary>The registered tool's id; none is registered here.</summary>
        public static string ToolId => string.Empty;

        /// <summary>Raised when a licence has been released; the stand-in never releases one.</summary>
        public static event EventHandler DeactivatedCompleted;

        public static RegistrationResult Register(string licenseKey) => new RegistrationResult(false, RefusedMessage);

        public static RegistrationResult Deactivate() => new RegistrationResult(false, RefusedMessage);

        public sealed class RegistrationResult
        {
            public RegistrationResult(bool success, string message)
            {
                Success = success;
                Message = message;
            }

            public bool Success { get; }
            public string Message { get; }
        }
    }

    /// <summary>The outcome of a software update check.</summary>
    public class UpdateResults
    {
    }

    /// <summary>The actions that a software update view raises.</summary>
    public interface ISoftwareUpdateView
    {
        event EventHandler DisconnectEventsEvent;
        event EventHandler CancelEvent;
        event EventHandler StartUpdateEvent;
    }
}
