/*
 * Describes a REST call's result: success flag, error code, payload and payload type.
 */
using System;
using System.Net.Http;

namespace WebServices.REST
{
	public interface IWebServiceResponseData
	{
		ResponseDataType DataType { get; }

		bool Success { get; }
		int ErrorCode { get; }

        APIResult Data { get; }
	}

	public enum ResponseDataType
	{
		Blob,
		String,
		FileStream,
		/// <summary>
		/// JSON and FILE are aliases with the same values as String and FileStream, so they compare
		/// equal.
		/// </summary>
		JSON = String, FILE = FileStream
	}
}
