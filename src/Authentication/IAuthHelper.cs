/*
 * Exposes Box sign-in, cancellation, sign-in state and the shared client.
 */
using System.Threading.Tasks;
using Box.V2;

namespace Box.Authentication
{
    internal interface IAuthHelper
    {
        BoxClient GetClient();
        bool IsSignedIn();
        Task<bool> SignInAsync(string productDisplayName);
        void CancelSignIn();
    }
}
