/*
 * Carries up to five strings as one navigation argument. The first two are required, and the rest
 * default to null when omitted.
 */
namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class MultipleParameters : EmptyParameters
    {
        /// <summary>
        /// Internal string parameter for inner use
        /// </summary>
        public string _1;
        public string _2;
        public string _3;
        public string _4;
        public string _5;

        public MultipleParameters(string s1, string s2, string s3 = null, string s4 = null, string s5 = null)
        {
            _1 = s1;
            _2 = s2;
            _3 = s3;
            _4 = s4;
            _5 = s5;
        }
    }
}
