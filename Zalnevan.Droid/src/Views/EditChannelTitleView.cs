/*
 * Lets the user rename the open channel. The edit field starts with the current title from the
 * view model's channel manager, and Save passes the field's text to the view model while IsLoading
 * drives the progress indicator. Close calls CloseViewModel without passing the text on.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The channel's title, to change and save.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.EditChannelTitleView")]
    public class EditChannelTitleView : BaseView<EditChannelTitleViewModel>
    {
        private TextView _textClose;
        private EditText _editTitle;
        private Button _buttonSave;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.EditChannelTitleView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("channel.detail.title.name");
            _editTitle = FindViewById<EditText>(Resource.Id.editTitle);
            // The field is filled once here; later edits reach the view model only when Save is
            // tapped.
            _editTitle.Text = ViewModel.OpenChannelManagerInstance.MemberChannel.Title;
            _buttonSave = FindViewById<Button>(Resource.Id.buttonSave);
            _buttonSave.Text = TranslationManager.Translate("save");

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            // The text is read at tap time, so whatever the field holds, an empty string included,
            // is what Save receives.
            _buttonSave.Click += (sender, e) => ViewModel.Save(_editTitle.Text);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.IsLoading))
                SetProgressVisibility(ViewModel.IsLoading);
        }
    }
}
