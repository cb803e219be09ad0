using MvvmCross.ViewModels;

namespace Zalnevan.Core
{
    /// <summary>
    /// The MvvmCross application of the Core: the platform's setup creates it, and its app start
    /// opens the first screen.
    /// </summary>
    public class ZalnevanApplication : MvxApplication
    {
        public override void Initialize()
        {
            RegisterCustomAppStart<ZalnevanAppStart>();
        }
    }
}
