/*
 * Carries a URL and a web view flag that is true unless the caller passes false.
 */
namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class RubricParameter : EmptyParameters
    {
        public string Url;
        public bool OverloadWebView;

        public RubricParameter(string url, bool needOverloadWebView = true)
        {
            Url = url;
            OverloadWebView = needOverloadWebView;
        }
    }
}
