namespace Zalnevan.Core.ViewModels.ParametersModels
{
    /// <summary>
    /// Carries one bool for navigation.
    /// </summary>
    public class BoolParameters : EmptyParameters
    {
        /// <summary>
        /// Internal bool parameter for inner use
        /// </summary>
        public bool _1 { get; private set; }

        public BoolParameters(bool p1)
        {
            _1 = p1;
        }
    }
}
