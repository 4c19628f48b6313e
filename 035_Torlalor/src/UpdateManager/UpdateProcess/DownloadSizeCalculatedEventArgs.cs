using System;

namespace Torlalor.UpdateManager.UpdateProcess 
{
	/// <summary>
	/// DownloadSizeCalculatedEventArgs - Downloaded Fikes Size calculated Event Arguments.
	/// Defines event data associated with this event.
	/// </summary>		
	public sealed class DownloadSizeCalculatedEventArgs : EventArgs 
	{
		#region DownloadSizeCalculatedEventArgs - Constructors

		/// <summary>
		/// Initializes a new instance of the DownloadSizeCalculatedEventArgs class.
		/// </summary>
		/// <param name="downloadSize">The downloaded file size in bytes</param>
		/// <param name="totalDownloadSize">The size in bytes that required disk space</param>		
		public DownloadSizeCalculatedEventArgs(long downloadSize, long totalDownloadSize = 0) 
		{
			// TotalDownloadSize defaults to 0 when the caller gives only the download size, so 0
			// can mean not supplied.
			DownloadSize = downloadSize;
			TotalDownloadSize = totalDownloadSize;
		}

		#endregion

		#region DownloadSizeCalculatedEventArgs - Public Properties

		/// <summary>
		/// Gets the size in bytes that required disk space
		/// </summary>
		public long TotalDownloadSize { get; private set; }

		/// <summary>
		/// Gets the downloaded file size
		/// </summary>
		public long DownloadSize { get; private set; }

		#endregion
	} 
}
