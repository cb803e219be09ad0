/*
 * Shows one message's text and sent date, and a list of channel members built from the view
 * model's MemberList. PrepareActivity fills the fixed texts and sets up the recycler's adapter and
 * row template, but leaves the list empty. The items arrive later through the MemberList change
 * notification. Subscribe only attaches the property-change handler, which also drives the
 * progress indicator.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Who has read a message and who has only received it.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.MessageDetailsView")]
    public class MessageDetailsView : BaseView<MessageDetailsViewModel>
    {
        private MvxRecyclerView _recyclerMembers;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MessageDetailsView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.Title;
            FindViewById<TextView>(Resource.Id.textMessage).Text = ViewModel.ChatMessage.GetText();
            FindViewById<TextView>(Resource.Id.textSentDate).Text = ViewModel.GetSentDateMessage();
            FindViewById<TextView>(Resource.Id.textNotReceived).Text = TranslationManager.Translate("message.info.notRecived");

            _recyclerMembers = FindViewById<MvxRecyclerView>(Resource.Id.recyclerMembers);
            // The adapter shares the activity's binding context, cast to the Android binding
            // interface the adapter's constructor takes.
            _recyclerMembers.Adapter = new MessageDetailsMembersRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            // Every member row is inflated from this template.
            _recyclerMembers.ItemTemplateId = Resource.Layout.item_message_details_members;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):

                    // The progress indicator simply mirrors IsLoading.
                    SetProgressVisibility(ViewModel.IsLoading);

                    break;
                // The list is made once, with a header before the readers and one before the rest.
                case nameof(ViewModel.MemberList):

                    _recyclerMembers.ItemsSource = ViewModel.MemberList;
                    // The "not received" text appears only for an empty list; for example, a count
                    // of 0 shows it and a count of 3 hides it.
                    FindViewById<TextView>(Resource.Id.textNotReceived).Visibility = ViewModel.MemberList.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

                    break;
            }
        }
    }
}
