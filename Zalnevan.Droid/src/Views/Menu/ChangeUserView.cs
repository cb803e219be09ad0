/*
 * Lists the stored accounts through ZalnevanUserRecyclerAdapter and lets the user pick one, add a
 * new one or save the choice. A row tap passes the bound account to SetSelectedAccount. When
 * SelectedAccount then changes, the whole adapter is refreshed so every row can redraw its
 * selected state. Save and add-account run view model commands, and close dismisses the screen.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views.Menu
{
    /// <summary>
    /// The stored accounts; a tap selects one (the adapter marks it) and Save switches to it.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Menu.ChangeUserView")]
    public class ChangeUserView : BaseView<ChangeUserViewModel>
    {
        private MvxRecyclerView _recyclerAccounts;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ChangeUserView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.textClose).Text = TranslationManager.Translate("close");
            // The title comes from the view model rather than from a translation key.
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.Title;
            FindViewById<Button>(Resource.Id.buttonAddAccount).Text = TranslationManager.Translate("change.user.new.account");
            FindViewById<Button>(Resource.Id.buttonSave).Text = TranslationManager.Translate("save");

            _recyclerAccounts = FindViewById<MvxRecyclerView>(Resource.Id.recyclerAccounts);
            // Unlike the icon screen's adapter, this one takes the binding context first and the
            // activity second.
            _recyclerAccounts.Adapter = new ZalnevanUserRecyclerAdapter((IMvxAndroidBindingContext)BindingContext, this);
            _recyclerAccounts.ItemTemplateId = Resource.Layout.item_zalnevan_user;
            _recyclerAccounts.ItemsSource = ViewModel.Accounts;
            // The click command receives the row's account object itself, not its position.
            _recyclerAccounts.ItemClick = new MvxCommand<ZalnevanAccount>(ViewModel.SetSelectedAccount);

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            FindViewById<TextView>(Resource.Id.textClose).Click += (sender, e) => ViewModel.CloseViewModel();
            FindViewById<Button>(Resource.Id.buttonAddAccount).Click += (sender, e) => ViewModel.AddNewUserCommand.Execute();
            FindViewById<Button>(Resource.Id.buttonSave).Click += (sender, e) => ViewModel.SaveCommand.Execute();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                // The adapter reads the selection when it binds a row.
                case nameof(ViewModel.SelectedAccount):
                    // A full refresh redraws both the newly selected row and the one selected
                    // before it.
                    _recyclerAccounts.Adapter.NotifyDataSetChanged();
                    break;
            }
        }
    }
}
