/*
 * Navigation service subclass that hands its view-model loader, view dispatcher and IoC provider
 * straight to MvxNavigationService.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.IoC;
using MvvmCross.Exceptions;
using MvvmCross.Views;
using System.Threading.Tasks;
using System.Threading;
namespace Zalnevan.Core.Extensions
{
    public class ZalnevanNavigationService : MvxNavigationService
    {
        public ZalnevanNavigationService(
            IMvxViewModelLoader viewModelLoader,
            IMvxViewDispatcher viewDispatcher,
            IMvxIoCProvider iocProvider)
            : base(viewModelLoader, viewDispatcher, iocProvider)
        {

        }

        /// <summary>
        /// Forwards the view model and token unchanged to the base Close and returns its result.
        /// </summary>
        public override Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default(CancellationToken))
        {
            return base.Close(viewModel, cancellationToken);
        }
    }
}
