/*
 * Lists attachments in a single recycler that switches between a grid of images and a list of
 * documents. _showingImages records which tab is active. ShowTab sets it, changes the layout mode
 * and refills the one adapter, and UpdateEmptyText reads it to choose the empty message. When the
 * view model replaces Images or Documents, the current tab is refilled. Item taps use the same
 * flag to decide whether to open the image viewer or the attachment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;
using Zalnevan.Droid.CustomEventArgs;
using Zalnevan.Droid.Extensions;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Images as a grid and documents as a list, with a tab for each; a single message's
    /// attachments are all of one kind and show without tabs.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.MultimediaView")]
    public class MultimediaView : BaseView<MultimediaViewModel>
    {
        private TextView _textClose;
        private TextView _textImages;
        private TextView _textDocuments;
        private TextView _textEmpty;
        private AutofitRecyclerView _recyclerMultimedia;
        private MultimediaRecyclerAdapter _adapter;

        /// <summary>
        /// True while the images tab is shown. The property handler, the empty text and the item
        /// clicks all read it.
        /// </summary>
        private bool _showingImages;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MultimediaView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("multimedia.title");

            _textImages = FindViewById<TextView>(Resource.Id.textImages);
            _textImages.Text = TranslationManager.Translate("channel_multimedia_images");
            _textDocuments = FindViewById<TextView>(Resource.Id.textDocuments);
            _textDocuments.Text = TranslationManager.Translate("channel_multimedia_documents");
            // The tab bar is hidden when only one kind of attachment is present, since there would
            // be nothing to switch between.
            FindViewById<LinearLayout>(Resource.Id.linearLayoutTabs).Visibility = ViewModel.ShowOnlyDocuments() || ViewModel.ShowOnlImages() ? ViewStates.Gone : ViewStates.Visible;

            _textEmpty = FindViewById<TextView>(Resource.Id.textEmpty);
            _recyclerMultimedia = FindViewById<AutofitRecyclerView>(Resource.Id.recyclerMultimedia);
            // The adapter gets a list of its own: ChangeDataSource clears it before filling it.
            _adapter = new MultimediaRecyclerAdapter(new List<Attachment>(), Adapter_OnItemClick, _recyclerMultimedia);
            _recyclerMultimedia.SetAdapter(_adapter);

            // Starts on images unless only documents are present. For example, when
            // ShowOnlyDocuments is true this calls ShowTab(false) and sets the linear layout.
            ShowTab(!ViewModel.ShowOnlyDocuments());

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            _textImages.Click += (sender, e) => ShowTab(true);
            _textDocuments.Click += (sender, e) => ShowTab(false);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):

                    SetProgressVisibility(ViewModel.IsLoading);
                    // The empty text is refreshed here as well because it stays hidden while
                    // loading. With 0 images and IsLoading true nothing is shown until loading
                    // ends.
                    UpdateEmptyText();

                    break;
                case nameof(ViewModel.Images):
                case nameof(ViewModel.Documents):

                    // A refresh of either collection refills the tab currently shown, even if the
                    // change was to the other collection.
                    ShowTab(_showingImages);

                    break;
            }
        }

        private void ShowTab(bool images)
        {
            _showingImages = images;
            // The layout mode is set before the data, so the new items are laid out as a grid or a
            // list from the start.
            _recyclerMultimedia.SetLayoutManagerMode(images ? AutofitRecyclerView.LayoutManagerMode.Grid : AutofitRecyclerView.LayoutManagerMode.Linear);
            _adapter.ChangeDataSource(images, images ? ViewModel.Images : ViewModel.Documents);
            UpdateEmptyText();
        }

        private void UpdateEmptyText()
        {
            // Counts the collection of the active tab, so the empty check matches what the adapter
            // was just given.
            int count = _showingImages ? ViewModel.ImagesCount() : ViewModel.DocumentCount();
            _textEmpty.Text = TranslationManager.Translate(_showingImages ? "channel_multimedia_images_empty" : "channel_multimedia_documents_empty");
            _textEmpty.Visibility = count == 0 && !ViewModel.IsLoading ? ViewStates.Visible : ViewStates.Gone;
        }

        private void Adapter_OnItemClick(object sender, AttachmentEventArgs e)
        {
            // Images are opened by their position in the list, while documents pass the attachment
            // itself.
            if (_showingImages)
                ViewModel.ShowImageAtPosition(e.Position);
            else
                ViewModel.ShowAttachment(e.Attachment);
        }
    }
}
