/*
 * Contract the login dialog relies on: shared config and client, login state, interactive login
 * and callback handling.
 */
using System.Threading.Tasks;
using Box.V2;
using Box.V2.Config;

namespace Box.Interfaces
{
	public interface ILoginHelper
	{
		BoxConfig GetConfig();
		BoxClient GetClient();
		bool IsLoggedIn();
		bool Login(nint parentHandle);
		bool IsCallbackUrl(string url);
		Task<bool> AuthenticateClientFromQuery(string query);
	}
}
