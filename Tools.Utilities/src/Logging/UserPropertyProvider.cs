/*
 * Gives the web request user's name if there is one, else the current Windows account's name.
 */
using System.Security.Principal;
using System.Web;

namespace Tools.Utilities.Logging
{
	public class UserPropertyProvider
	{
		public override string ToString()
		{
			return ((HttpContext.Current?.User?.Identity) ?? WindowsIdentity.GetCurrent()).Name;
		}
	}
}
