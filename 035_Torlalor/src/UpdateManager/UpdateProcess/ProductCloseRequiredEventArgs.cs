using System;

namespace Torlalor.UpdateManager.UpdateProcess 
{
	/// <summary>
	/// Product close required event arguments (required by UpdateProcess)
	/// Defines event data associated with this event.
	/// </summary>
	public class ProductCloseRequiredEventArgs : EventArgs 
	{

		#region ProductCloseRequiredEventArgs - Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="productName">The running product name.</param>
		public ProductCloseRequiredEventArgs(string productName) 
		{
            // Handlers set Cancel to true to stop closing the product; it starts false so the
            // default is to proceed.
            Cancel = false;
            ProductName = productName;
		}

		#endregion

		#region ProductCloseRequiredEventArgs - Public Properties

		/// <summary>
		/// Gets the product name.
		/// </summary>
		public string ProductName { get; private set;}

		/// <summary>
		/// Gets if the product closing process is being canceled
		/// </summary>
		/// <value>If the product closing process is being canceled</value>
		public bool Cancel { get; set; }

		#endregion

	}
}
