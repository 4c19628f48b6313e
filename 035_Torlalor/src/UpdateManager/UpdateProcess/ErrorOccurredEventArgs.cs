using System;
using Torlalor.UpdateManager.Errors;

namespace Torlalor.UpdateManager.UpdateProcess 
{
	/// <summary>
	/// ErrorOccurredEventArgs
	/// Defines event data associated with this event.
	/// </summary>
	public class ErrorOccurredEventArgs : EventArgs 
	{

		#region ErrorOccurredEventArgs - Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">The error that occurred.</param>
		public ErrorOccurredEventArgs(ErrorException error) 
		{
			// Stored as given; a null error is not rejected.
			Error = error;
		}

		#endregion

		#region ErrorOccurredEventArgs - Public Properties

		/// <summary>
		/// Gets the error type.
		/// </summary>
		public ErrorException Error { get; private set; }

		#endregion
	}
}
