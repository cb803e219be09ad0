/*
 * Lets the user send documents as the answer to a task message. It shows the task's title, an
 * optional due date and the task text, then the list of documents and a button that ends the
 * submission. Documents are added through ShowSelector and removed through RemoveFromList, and
 * both hand the work to the view model. These methods are public, and the documents adapter is
 * given this view. Closing goes through CloseViewModel whether it comes from the button or from
 * Back. The view model's IsLoading drives the progress indicator, and the document picker also
 * sets that flag.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Adapters;
using Zalnevan.Droid.Services;
using Zalnevan.Core.ViewModels.Modals;

namespace Zalnevan.Droid.Views.Modals
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.SubmitTaskView")]
    public class SubmitTaskView : BaseView<SubmitTaskViewModel>
    {
        private TextView _textClose;
        private TextView _textSubmit;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SubmitTaskView);

            PrepareActivity();
        }

        /// <summary>
        /// The title, due date and text come from the task message; the list shows the documents
        /// and, last, the add-document row.
        /// </summary>
        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.ViewTitle();

            TextView textDueDate = FindViewById<TextView>(Resource.Id.textDueDate);
            // ShowDueDateString is asked twice: once for the visibility, and once so that no date
            // is formatted when it is hidden.
            textDueDate.Visibility = ViewModel.ShowDueDateString() ? ViewStates.Visible : ViewStates.Gone;
            if (ViewModel.ShowDueDateString())
                textDueDate.Text = ViewModel.DueDateString();

            FindViewById<TextView>(Resource.Id.textMessage).Text = ViewModel.GetMessageString();
            FindViewById<TextView>(Resource.Id.textDocumentList).Text = TranslationManager.Translate("message.submission.documentList");

            MvxRecyclerView recyclerDocuments = FindViewById<MvxRecyclerView>(Resource.Id.recyclerDocuments);
            recyclerDocuments.Adapter = new SubmitDocumentsRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            recyclerDocuments.ItemTemplateId = Resource.Layout.item_submit_documents;
            // ItemsSource is set only here, and nothing else in this view assigns it again.
            recyclerDocuments.ItemsSource = ViewModel.Documents;

            _textSubmit = FindViewById<TextView>(Resource.Id.textSubmit);
            _textSubmit.Text = TranslationManager.Translate("message.submission.endSubmission");

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += Close_OnClick;
            // The submit command is run with a null parameter.
            _textSubmit.Click += (sender, e) => ViewModel.SubmitDocumentsCommand.Execute(null);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsLoading is the only property this view reacts to.
            if (e.PropertyName == nameof(ViewModel.IsLoading))
                SetProgressVisibility(ViewModel.IsLoading);
        }

        /// <summary>
        /// Back closes as the close button does, so pending documents are confirmed first.
        /// </summary>
        public override void OnBackPressed()
        {
            // base.OnBackPressed is not called, so the activity finishes only if the view model
            // closes it.
            ViewModel.CloseViewModel();
        }

        protected void Close_OnClick(Object sender, EventArgs e)
        {
            ViewModel.CloseViewModel();
        }

        /// <summary>
        /// Lets the user pick a file and adds it to the documents to submit.
        /// </summary>
        public void ShowSelector()
        {
            // MediaService gets three callbacks. The picked document goes to AddDocument, the
            // loading state is copied into IsLoading (which ViewModel_PropertyChanged turns into
            // the progress indicator), and SendAlert is passed for the alerts the picker raises.
            MediaService.ShowDocumentPicker(ViewModel.AddDocument, loading => ViewModel.IsLoading = loading, Core.App.MessageDialog.SendAlert);
        }

        /// <summary>
        /// The view model asks first and drops only documents not sent yet.
        /// </summary>
        public void RemoveFromList(Document document)
        {
            // The completion callback is empty, so the view does nothing more once the removal is
            // done.
            ViewModel.RemoveDocument(document, () => { });
        }
    }
}
