using MvvmCross;
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Core.Helpers
{
    /// <summary>
    /// Store rating prompt through the platform's IStoreReviewService; nothing happens on a
    /// platform that registers none.
    /// </summary>
    public static class CrossStoreReview
    {
        public static void Review()
        {
            if (Mvx.IoCProvider.TryResolve<IStoreReviewService>(out var service))
            {
                service.Review();
            }
        }

        /// <summary>
        /// Counts one use per day; when the launch counter runs out the prompt is requested and the
        /// counter starts again, until the user has been asked twice or declined.
        /// </summary>
        public static void ReviewIfItsTime()
        {
            if (!StoredValuesHelper.CheckIfAskReview() || !StoredValuesHelper.CheckIfDifferentDay())
            {
                return;
            }
            var counter = StoredValuesHelper.GetLaunchCounter() - 1;
            if (counter > 0)
            {
                StoredValuesHelper.SaveLaunchCounter(counter);
            }
            else if (Mvx.IoCProvider.TryResolve<IStoreReviewService>(out var service))
            {
                StoredValuesHelper.ResetLaunchCounter();
                service.RequestReview();
            }
        }
    }
}
