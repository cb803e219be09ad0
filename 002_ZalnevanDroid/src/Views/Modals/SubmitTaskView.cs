using Android.App;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Services;
using Zalnevan.Core.ViewModels.Modals;

namespace Zalnevan.Droid.Views.Modals
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.SubmitTaskView")]
    public class SubmitTaskView : BaseView<SubmitTaskViewModel>
    {
        /// <summary>
        /// Lets the user pick a file and adds it to the documents to submit.
        /// </summary>
        public void ShowSelector()
        {
            MediaService.ShowDocumentPicker(ViewModel.AddDocument, loading => ViewModel.IsLoading = loading, Core.App.MessageDialog.SendAlert);
        }

        /// <summary>
        /// The view model asks first and drops only documents not sent yet.
        /// </summary>
        public void RemoveFromList(Document document)
        {
            ViewModel.RemoveDocument(document, () => { });
        }
    }
}
