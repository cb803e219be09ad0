/*
 * Lists accounts for the change-user screen through MvvmCross binding, then sets each row by hand:
 * type icon, name, email, a selection check and a social-login badge. A tap on a holder runs the
 * adapter's ItemClick command with the DataContext of that holder's binding context, so the
 * command receives the bound account. The screen supplies the Context for drawable lookup and the
 * view model that says which account is selected.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views.Menu;
using AndroidX.RecyclerView;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;

namespace Zalnevan.Droid.Adapters
{
    public class ZalnevanUserRecyclerAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// The owning screen, used as the Context for drawable lookups and read for its view model
        /// on every bind.
        /// </summary>
        ChangeUserView _baseContext;

        public ZalnevanUserRecyclerAdapter(IMvxAndroidBindingContext bindingContext, ChangeUserView baseContext)
            : base(bindingContext)
        {
            _baseContext = baseContext;
        }
         
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var usersViewHolder = new ZalnevanUserViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext);
            // The closure captures itemBindingContext, so the DataContext it reads at tap time is
            // the item that holder was last bound to.
            usersViewHolder.Click += (sender, args) => ExecuteCommandOnItem(ItemClick, ((IMvxBindingContext)itemBindingContext).DataContext);
            return usersViewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base bind runs first, so the DataContext is set before the views are changed by
            // hand.
            base.OnBindViewHolder(holder, position);
            // Items are expected to be ZalnevanAccount; any other item type throws on this cast.
            ZalnevanAccount user = (ZalnevanAccount)GetItem(holder.BindingAdapterPosition);
            var viewHolder = holder as ZalnevanUserViewHolder;
            // The icon name comes from Converters.ConvertUserTypeToIcon and resolves to a drawable
            // through the screen's Context.
            viewHolder.userType.SetImageResource(ImageHelper.GetDrawableIcon(_baseContext, Converters.ConvertUserTypeToIcon(user)));
            // Both tints are fixed values, the same on every row.
            viewHolder.userType.SetColorFilter(CustomColors.GetSolidColor(0x555555));
            viewHolder.userName.Text = user.GetFullName();
            viewHolder.userEmail.Text = user.Email;
            // Invisible rather than Gone keeps the check's space, so selected and unselected rows
            // line up.
            viewHolder.check.Visibility = _baseContext.ViewModel.IsSelectedAccount(user) ? ViewStates.Visible : ViewStates.Invisible;
            viewHolder.check.SetColorFilter(CustomColors.GetSolidColor(0x00B1A4));
            // Non-social accounts hide the badge, although the next line still sets its image.
            viewHolder.image_social.Visibility = user.IsSocialAccount() ? ViewStates.Visible : ViewStates.Gone;
            // Microsoft accounts get the "microsoft" drawable; every other account gets the
            // "google" one.
            viewHolder.image_social.SetImageResource(user.IsMicrosoftAccount() ? ImageHelper.GetDrawableIcon(_baseContext, "microsoft") : ImageHelper.GetDrawableIcon(_baseContext, "google"));
        }

        class ZalnevanUserViewHolder : MvxRecyclerViewHolder
        {
            public ImageView userType;
            public ImageView check;
            public TextView userName;
            public TextView userEmail;
            public ImageView image_social;

            /// <summary>
            /// Child views are looked up once here and reused on each bind of this holder.
            /// </summary>
            public ZalnevanUserViewHolder(View ItemView, IMvxAndroidBindingContext context) : base(ItemView, context)
            {
                userType = ItemView.FindViewById<ImageView>(Resource.Id.imgAvatar);
                check = ItemView.FindViewById<ImageView>(Resource.Id.check);
                userName = ItemView.FindViewById<TextView>(Resource.Id.txtUserName);
                userEmail = ItemView.FindViewById<TextView>(Resource.Id.txtUserEmail);
                image_social = ItemView.FindViewById<ImageView>(Resource.Id.image_social);
            }
        }
    }
}
