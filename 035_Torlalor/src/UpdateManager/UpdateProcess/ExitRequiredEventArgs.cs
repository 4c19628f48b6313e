using System;

namespace Torlalor.UpdateManager.UpdateProcess 
{
	/// <summary>
	/// Exit Required Event Args
	/// Defines event data associated with this event.
	/// </summary>
	public class ExitRequiredEventArgs : EventArgs 
	{

		#region ExitRequiredEventArgs - Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="forceExit">True if the application is force to exit, False if the application is asking user confirmation for continue with the exit.</param>
		public ExitRequiredEventArgs(bool forceExit) 
		{
			// True means exit without asking; false means the user is asked to confirm.
			ForceExit = forceExit;
		}

		#endregion

		#region ExitRequiredEventArgs - Public Properties

		/// <summary>
		/// Gets if the application is forced to exit.
		/// </summary>
		public bool ForceExit { get; private set; }

		#endregion
	}
}
