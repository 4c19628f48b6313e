/*
 * Declares the internal RequestResponseHelper class, which defines no fields or methods.
 */
using BaseServices.Services;
using CommServices.Services.VCIs;
using BraviMex.Models;
using System.Timers;

namespace BraviMex.Helper
{
	class RequestResponseHelper
	{
	}
}
