/*
 * Holds the URL and a web view flag for a rubric detail screen, both taken from RubricParameter in
 * Prepare. Link raises change notifications for the view; OverloadWebView is set only in Prepare.
 */
namespace Zalnevan.Core.ViewModels
{
    using Microsoft.Extensions.Logging;
    using MvvmCross.Navigation;

    public class RubricDetailViewModel : BaseViewModel
    {
        private string _link;

        public string Link
        {
            get => _link;
            set
            {
                _link = value;
                RaisePropertyChanged(() => Link);
            }
        }

        public bool OverloadWebView { get; private set; }

        public RubricDetailViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            
        }

        public override void Prepare(ViewModels.ParametersModels.EmptyParameters par)
        {

            // A direct cast, so any other parameter type throws InvalidCastException.
            var parametro = (ParametersModels.RubricParameter)par;

            // A null Url becomes an empty string, so the view never receives a null Link.
            if (parametro.Url != null)
            {
                this.Link = parametro.Url;
            }
            else
            {
                this.Link = "";
            }

            this.OverloadWebView = parametro.OverloadWebView;

        }
    }
}
