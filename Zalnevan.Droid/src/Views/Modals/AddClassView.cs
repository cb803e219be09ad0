/*
 * Adds the user to a class from an invitation code in two steps. Typing stores the code in the
 * view model. The add button runs a command that looks the code up, and the resulting Guid or
 * CodeAccepted notification calls UpdateConfirmation to show who was found and label the confirm
 * button. The confirm button then runs the second command. Changing the code after an invitee was
 * found resets the view model's results through SetNulls, so a confirmation never refers to an old
 * code.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels.Modals;

namespace Zalnevan.Droid.Views.Modals
{
    /// <summary>
    /// Adds a class by invitation code in two steps: the code names the invitee, then the user
    /// confirms.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.AddClassView")]
    public class AddClassView : BaseView<AddClassViewModel>
    {
        private TextView _textClose;
        private EditText _editToken;
        private Button _buttonAdd;
        private LinearLayout _linearLayoutConfirm;
        private Button _buttonConfirm;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddClassView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("addClass.title");
            _editToken = FindViewById<EditText>(Resource.Id.editToken);
            _editToken.Hint = TranslationManager.Translate("addClass.token");
            _buttonAdd = FindViewById<Button>(Resource.Id.buttonAdd);
            _buttonAdd.Text = TranslationManager.Translate("addClass.buttonAction");
            _linearLayoutConfirm = FindViewById<LinearLayout>(Resource.Id.linearLayoutConfirm);
            // The confirm button gets no text here; UpdateConfirmation sets it from the user type.
            _buttonConfirm = FindViewById<Button>(Resource.Id.buttonConfirm);

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            _editToken.TextChanged += EditToken_TextChanged;
            // This is the first step; it fills the data the confirmation section reads.
            _buttonAdd.Click += (sender, e) => ViewModel.AddUserToClassCommand.Execute();
            _buttonConfirm.Click += (sender, e) => ViewModel.ConfirmAddUserToClassCommand.Execute();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// A changed code starts again from the first step.
        /// </summary>
        private void EditToken_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            ViewModel.Token = _editToken.Text;
            // While no invitee is named there is nothing to reset, so only the code is stored.
            if (ViewModel.Guid != null)
                ViewModel.SetNulls();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    // The spinner mirrors IsLoading during both steps.
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                case nameof(ViewModel.Guid):
                case nameof(ViewModel.CodeAccepted):
                    UpdateConfirmation();
                    break;
            }
        }

        /// <summary>
        /// The confirmation shows once the server named the invitee; a broadcast has no user type
        /// to show.
        /// </summary>
        private void UpdateConfirmation()
        {
            // A non-null Guid is what marks the first step as done.
            _linearLayoutConfirm.Visibility = ViewModel.Guid != null ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.textUserName).Text = ViewModel.UserName;
            TextView textUserType = FindViewById<TextView>(Resource.Id.textUserType);
            textUserType.Text = ViewModel.GetUserTypeText();
            // For example, UserType 3 hides the type label, and any other value shows it.
            textUserType.Visibility = ViewModel.UserType == 3 ? ViewStates.Gone : ViewStates.Visible;
            // The button's wording also depends on the user type, as the view model decides.
            _buttonConfirm.Text = ViewModel.GetUserTypeTextButton();
        }
    }
}
