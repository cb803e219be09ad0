/*
 * Passes a member list and a parent view model as one navigation argument. Both are stored by
 * reference, so changes to the list are shared with the caller.
 */
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using System.Collections.Generic;

namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class NewGroupParameters : EmptyParameters
    {
        public List<Member> _originalMembers;
        public BaseViewModel _parentViewModel;

        public NewGroupParameters(List<Member> originalMembers, BaseViewModel parentViewModel)
        {
            _originalMembers = originalMembers;
            _parentViewModel = parentViewModel;
        }
    }
}
