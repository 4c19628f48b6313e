/*
 * Keeps a logon session's tokens current. Logon verifies the caller, starts connectivity
 * monitoring and has a TokenManager with two registered providers fetch tokens, online or offline
 * depending on a 3-second connectivity check. A one-shot timer is then armed for the earliest
 * token expiry. When it fires, the tokens are refreshed if connected and the timer is re-armed,
 * and a connectivity-change event triggers an online fetch that re-arms it too. These fetch,
 * refresh and re-arm steps all run inside WithInternetLock, so they never overlap; LoggOff, also
 * reached through Dispose, stops monitoring and disarms the timer.
 */
using EltaNia.Security;
using EltaNia.Services.Security;
using Applications.Core;
using BaseServices;
using Common;
using Common.Models;
using MetadataServices.Services;
using SecurityServices;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WebServices;

namespace EltaNia.Services
{
    sealed internal class ApplicationSecurityService : IApplicationSecurityService, IDisposable
    {
        private readonly string MY_TYPE = nameof(ApplicationSecurityService);
        /// <summary>
        /// Set true by a successful online fetch in Logon or by a reconnect fetch, and cleared by
        /// LoggOff; while true, Logon returns true at once without building anything.
        /// </summary>
        private bool _isOnline = false;
        /// <summary>
        /// One-shot timer, created disarmed; only SetTokenExpiryTimer arms it, and the expiry
        /// handler and LoggOff disarm it.
        /// </summary>
        private Timer _tokenTimer;
        private readonly IAppSecurityMetadataService _securityMetadataSvc;
        private InternetConnectionChecker _internetConnectionChecker;
        /// <summary>
        /// A count of one serialises token work between Logon, the timer callback and the
        /// connectivity event.
        /// </summary>
        private readonly SemaphoreSlim _internetChangeLock = new SemaphoreSlim(1, 1);
        private TokenManager _tokenManager;

        /// <summary>
        /// Sets up shared settings from the working directory and release environment before any
        /// logon; the metadata service built here is shared by both token providers that Logon
        /// registers.
        /// </summary>
        internal ApplicationSecurityService(string workingDir, ReleaseEnvironment releaseEnvironment)
        {
            AppSettingsHandler.Instance.SetReleaseEnvironment(releaseEnvironment);
            _securityMetadataSvc = new AppSecurityMetadataService(workingDir);
            ApplicationSettingsDataProvider.Instance.Initialize(workingDir, releaseEnvironment);
        }
        public async Task<bool> Logon(AuthToken authToken)
        {
            const string MY_NAME = nameof(Logon);
            var returnValue = false;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args =
                [
                    new Argument { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) }
                ];
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.STARTING, MY_TYPE, MY_NAME, args), LogLevel.Trace);
            }
            // An unverified caller gets false, with no monitoring, timer or tokens set up.
            if (ZenvivanRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                if (_isOnline)
                    returnValue = true;
                else
                {
                    _internetConnectionChecker = new InternetConnectionChecker(authToken, null);
                    _internetConnectionChecker.ConnectionStatusChanged += InternetConnectionChecker_ConnectionStatusChanged;
                    _internetConnectionChecker.StartMonitoringConnectivity(1000, 3000);
                    // The timer state is the token, handed back to OnTokenExpired; Infinite due
                    // time and period keep it silent until SetTokenExpiryTimer arms it.
                    _tokenTimer = new Timer(OnTokenExpired, authToken, Timeout.Infinite, Timeout.Infinite);
                    _tokenManager = new TokenManager()
                        .Register(new TorlalorTokenProvider(_securityMetadataSvc), authToken)
                        .Register(new ADPTokenProvider(_securityMetadataSvc), authToken);
                    // The lock is held across the check and the fetch, so a connectivity event
                    // arriving meanwhile waits instead of fetching at the same time.
                    await WithInternetLock(async () =>
                    {
                        if (await _internetConnectionChecker.IsConnectedToInternet(3000))
                        {
                            returnValue = await _tokenManager.FetchAll(authToken, RequestType.Online);
                            // _isOnline is set to true only when FetchAll succeeds.
                            _isOnline = returnValue;
                        }
                        else
                        {
                            // The offline fetch result becomes the return value, so Logon can
                            // return true while _isOnline stays false.
                            returnValue = await _tokenManager.FetchAll(authToken, RequestType.Offline);
                            _isOnline = false;
                        }
                        // Armed after either branch, so tokens fetched offline also get an expiry
                        // timer.
                        SetTokenExpiryTimer(authToken);
                    });
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME, returnValue: new ReturnValue { Type = nameof(Boolean), Value = returnValue }), LogLevel.Trace);
            return returnValue;
        }
        /// <summary>
        /// The checker, token manager and timer objects stay in place; a later Logon replaces them,
        /// since _isOnline is now false.
        /// </summary>
        public void LoggOff()
        {
            _isOnline = false;
            _internetConnectionChecker?.StopMonitoringConnectivity();
            _tokenTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
        /// <summary>
        /// The release sits in finally so that an operation which throws still frees the lock;
        /// without it, every later fetch would wait forever.
        /// </summary>
        async Task WithInternetLock(Func<Task> operation)
        {
            await _internetChangeLock.WaitAsync();
            try
            {
                await operation();
            }
            finally
            {
                _internetChangeLock.Release();
            }
        }
        /// <summary>
        /// Timer callbacks return void, so the task is discarded; HandleTokenExpiredAsync catches
        /// and logs its own exceptions.
        /// </summary>
        private void OnTokenExpired(object state) => HandleTokenExpiredAsync(state);
        private async Task HandleTokenExpiredAsync(object state)
        {
            const string MY_NAME = nameof(HandleTokenExpiredAsync);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args =
                [
                    new Argument { Name = nameof(state), Value = state, Type = nameof(Object) }
                ];
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.STARTING, MY_TYPE, MY_NAME, args), LogLevel.Trace);
            }
            try
            {
                // Disarmed first; it stays disarmed unless the refresh below re-arms it.
                _tokenTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                // Both are null until a verified Logon has gone past its online shortcut.
                if (_internetConnectionChecker == null || _tokenManager == null)
                    return;
                await WithInternetLock(async () =>
                {
                    // When offline, the timer is not re-armed. A later reconnect fetch runs
                    // through HandleInternetChangeAsync and re-arms the timer.
                    if (await _internetConnectionChecker.IsConnectedToInternet(3000))
                    {
                        await _tokenManager.RefreshAll((state as AuthToken)!);
                        SetTokenExpiryTimer((state as AuthToken)!);
                    }
                });
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME, null, null, ex), LogLevel.Warning);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME), LogLevel.Trace);
        }
        /// <summary>
        /// Event handlers return void, so the task is discarded; HandleInternetChangeAsync catches
        /// and logs its own exceptions.
        /// </summary>
        private void InternetConnectionChecker_ConnectionStatusChanged(object? sender, InternetStateChangedEventArgs e) => HandleInternetChangeAsync(e);
        private async Task HandleInternetChangeAsync(InternetStateChangedEventArgs e)
        {
            const string MY_NAME = nameof(HandleInternetChangeAsync);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args =
                [
                    new Argument { Name = nameof(e), Value = e, Type = nameof(InternetStateChangedEventArgs) }
                ];
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.STARTING, MY_TYPE, MY_NAME, args), LogLevel.Trace);
            }
            try
            {
                // Only a change to connected acts; a disconnect, null event args or an event that
                // comes before the token manager exists does nothing.
                if ((e?.IsConnected ?? false) && _tokenManager != null)
                {
                    await WithInternetLock(async () =>
                    {
                        await _tokenManager.FetchAll(e.State as AuthToken, RequestType.Online);
                        _isOnline = true;
                        // Re-arms the timer that the expiry handler left disarmed while offline.
                        SetTokenExpiryTimer((e.State as AuthToken)!);
                    });
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME, null, null, ex), LogLevel.Warning);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME), LogLevel.Trace);
        }
        private void SetTokenExpiryTimer(AuthToken authToken)
        {
            const string MY_NAME = nameof(SetTokenExpiryTimer);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args =
                [
                    new Argument { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) }
                ];
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.STARTING, MY_TYPE, MY_NAME, args), LogLevel.Trace);
            }
            // Example: an earliest expiry of 10:30 with a local time of 10:00 gives 30 minutes,
            // and the period of -1 ms makes the timer fire once. With no expiry the timer is left
            // as it was.
            var earliestExpiry = _tokenManager.GetEarliestTokenExpiry(authToken);
            if (earliestExpiry.HasValue)
            {
                TimeSpan remaining = earliestExpiry.Value - DateTime.Now;
                if (remaining > TimeSpan.Zero)
                    _tokenTimer?.Change(remaining, TimeSpan.FromMilliseconds(-1));
                else
                    // An expiry already past (a refresh that failed) is retried after a minute,
                    // not at once, so a refresh that keeps failing does not run in a loop.
                    _tokenTimer?.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(-1));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BaseResponseCodes.ENDING, MY_TYPE, MY_NAME), LogLevel.Trace);
        }
        /// <summary>
        /// Dispose only logs off; the timer and the semaphore themselves are not disposed here.
        /// </summary>
        public void Dispose() => LoggOff();
    }
}
