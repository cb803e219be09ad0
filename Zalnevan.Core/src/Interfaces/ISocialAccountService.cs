/*
 * Platform social-login refresh and sign-out, each reporting success asynchronously, plus a reset
 * keyed by a type character.
 */
using System.Threading.Tasks;

namespace Zalnevan.Core.Interfaces
{
    public interface ISocialAccountService
    {
        Task<bool> RefreshLogin();

        Task<bool> FinishOffSocialAccount();

        void ResetSocialType(char type);
    }
}
