/*
 * Bundles a user profile, a parent ChooseUserProfileViewModel and an optional email as one
 * navigation argument; the email is null unless the caller supplies one.
 */
namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class UserLoginParameters : EmptyParameters
    {
        public Models.UserProfile UserProfile { get; private set; }
        public ChooseUserProfileViewModel ParentViewModel { get; private set; }
        public string Email { get; private set; }

        public UserLoginParameters(Models.UserProfile userProfile, ChooseUserProfileViewModel parentViewModel, string email = null)
        {
            UserProfile = userProfile;
            ParentViewModel = parentViewModel;
            Email = email;
        }
    }
}
