/*
 * Declares the public XMC1404Helper class, which defines no fields or methods.
 */
using BaseServices.Services;
using BraviMex.Models;
using BraviMex.Services;

namespace BraviMex.Helper
{
	public class XMC1404Helper
	{
	}
}
