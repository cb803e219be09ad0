/*
 * Opens a URL in the platform browser, or the app's store page.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IOpenBrowser
    {
        void OpenURL(string URL);

        void OpenStorePage();
    }
}
