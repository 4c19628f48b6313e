/*
 * Holds nine settings for one usage row as plain read-write properties over private fields, with
 * no checks or conversion on set. Unset values keep the field defaults: false, 0, 0f, or null for
 * the two strings.
 */
using System.Runtime.CompilerServices;

namespace BMSServices.Services.Features.DTSF
{
    /// <summary>
    /// Every accessor carries NoInlining, so the JIT keeps each get and set as a separate call
    /// instead of folding it into the caller.
    /// </summary>
    public class UsageRowParameters
	{
		private bool _commaSeperated;
		/// <summary>
		/// The four counts accept any int, including zero and negatives, and nothing here ties them
		/// to each other.
		/// </summary>
		private int _initialCount;
		private int _rowCount;
		private int _totalBytesCount;
		private int _dataBytesCount;
		private float _multiplier;
		private float _constant;
		private string _units; 
		private string _displayFormat;

		public bool CommaSeperated
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _commaSeperated; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _commaSeperated = value; }
		}

		public int InitialCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _initialCount; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _initialCount = value; }
		}

		public int RowCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _rowCount; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _rowCount = value; }
		}

		public int TotalBytesCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _totalBytesCount; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _totalBytesCount = value; }
		}

		public int DataBytesCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _dataBytesCount; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _dataBytesCount = value; }
		}

		public float Multiplier
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _multiplier; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _multiplier = value; }
		}

		public float Constant
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _constant; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _constant = value; }
		}

		public string Units
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _units; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _units = value; }
		}

		public string DisplayFormat
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _displayFormat; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _displayFormat = value; }
		}
	}
}
