/*
 * Two platform entry points for asking the user to review the app.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IStoreReviewService
    {
        void RequestReview();
        void Review();
    }
}
