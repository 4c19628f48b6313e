/*
 * Forwards update-sync calls (install status, stopping a push download, locking and unlocking
 * updates) to a remote IUpdateSync object reached through .NET Remoting. The constructor adds the
 * instance to the shared static Providers list, and Cleanup removes it. Initialize must run before
 * any member is used. Each member checks disposal first, then whether the service is running, and
 * only then calls the remote object.
 */
using System;
using System.Runtime.CompilerServices;
using Native.Security;

namespace Torlalor.UpdateManager.Remoting;

internal sealed class UpdateSyncRemotingProxy : ServiceRemotingProxy, IUpdateSync
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public UpdateSyncRemotingProxy()
	{
		try
		{
			ServiceRemotingProxy.Providers.Add(this);
		}
		catch
		{
			// A failed registration is only logged, so the constructor still completes and the
			// proxy simply stays out of Providers.
			Torlalor.UpdateManager.Utilities.Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage(NativeCryptoHelper.DecryptString(908)));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void Cleanup()
	{
		try
		{
			ServiceRemotingProxy.Providers.Remove(this);
		}
		finally
		{
			// Running this in finally means base cleanup still happens when removing from
			// Providers throws.
			base.Cleanup();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Initialize()
	{
		base.Initialize();
		// GetObject only builds a proxy for the URI, so connection problems surface at the first
		// member call.
		this.remoteSync = (IUpdateSync)Activator.GetObject(typeof(IUpdateSync), RemotingConstants.UpdateSyncUri);
	}

	public bool PushInstalling
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (base.Disposed)
			{
				throw new ObjectDisposedException(NativeCryptoHelper.DecryptString(32));
			}
			if (!RemotingProvider.IsServiceRunning())
			{
				// This makes a stopped service fail with a service error before the remote call is
				// tried.
				throw new Torlalor.UpdateManager.Errors.ServiceNotRunningErrorException(Torlalor.UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
			}
			return this.remoteSync.PushInstalling;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void StopPushDownload()
	{
		if (base.Disposed)
		{
			throw new ObjectDisposedException(NativeCryptoHelper.DecryptString(32));
		}
		if (!RemotingProvider.IsServiceRunning())
		{
			throw new Torlalor.UpdateManager.Errors.ServiceNotRunningErrorException(Torlalor.UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
		}
		this.remoteSync.StopPushDownload();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool LockUpdates()
	{
		if (base.Disposed)
		{
			throw new ObjectDisposedException(NativeCryptoHelper.DecryptString(32));
		}
		if (!RemotingProvider.IsServiceRunning())
		{
			throw new Torlalor.UpdateManager.Errors.ServiceNotRunningErrorException(Torlalor.UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
		}
		return this.remoteSync.LockUpdates();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UnlockUpdates()
	{
		if (base.Disposed)
		{
			throw new ObjectDisposedException(NativeCryptoHelper.DecryptString(32));
		}
		if (!RemotingProvider.IsServiceRunning())
		{
			throw new Torlalor.UpdateManager.Errors.ServiceNotRunningErrorException(Torlalor.UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
		}
		this.remoteSync.UnlockUpdates();
	}

	/// <summary>
	/// Remote endpoint assigned by Initialize, and null until then.
	/// </summary>
	private IUpdateSync remoteSync;
}
