/*
 * Shows a web page whose address arrives as the first string of a StringParameters navigation
 * argument and is exposed as the bindable Link.
 */
using System;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Zalnevan.Core.ViewModels.ParametersModels;
using MvvmCross;

namespace Zalnevan.Core.ViewModels
{
    public class WebViewViewModel : BaseViewModel
    {
        string _link;
        public string Link
        {
            get { return _link; }
            set {
                _link = value;
                RaisePropertyChanged(nameof(Link));
            }
        }

        public WebViewViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
        }

        public override void Prepare(EmptyParameters par)
        {
            // The cast requires navigation with StringParameters; an argument of any other type
            // throws InvalidCastException here.
            StringParameters parameters = (StringParameters)par;
            Mvx.IoCProvider.RegisterSingleton(this);
            // Null or empty input becomes an empty Link, so bindings never receive null.
            if (!String.IsNullOrEmpty(parameters.firstString))
            {
                Link = parameters.firstString;
            }
            else
            { 
                Link = "";
            }
        }
    }
}
