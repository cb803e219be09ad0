/*
 * Carries one or two strings as a navigation argument; the second is null unless given.
 * WebViewViewModel reads the first.
 */
namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class StringParameters : EmptyParameters
    {
        /// <summary>
        /// Internal string parameter for inner use
        /// </summary>
        public string firstString { get; private set; }
        public string secondString { get; private set; }

        public StringParameters(string fS, string sS = null)
        {
            firstString = fS;
            secondString = sS;
        }
    }
}
