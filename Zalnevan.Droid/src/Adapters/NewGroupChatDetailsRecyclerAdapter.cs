/*
 * Lists the members chosen for a new group chat, each as a row with a coloured circle, initials
 * and full name. Each holder gets its own MvvmCross binding context; after the base binding runs,
 * OnBindViewHolder fills these views by hand from the Member at the holder's position, skipping
 * any view the layout lacks.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using AView = Android.Views;

namespace Zalnevan.Droid.Adapters
{
    public class NewGroupChatDetailsRecyclerAdapter : MvxRecyclerAdapter
    {
        private readonly NewGroupChatDetailsView mContext;

        public NewGroupChatDetailsRecyclerAdapter(NewGroupChatDetailsView view, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            mContext = view;
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // One binding context per holder, built from the parent's context and the adapter's
            // shared inflater holder.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            return new NewGroupChatDetailsViewHolder(this.InflateViewForHolder(parent, viewType, bindingContext), bindingContext);
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Items must be Member instances; the index is the holder's BindingAdapterPosition
            // rather than the position argument.
            Member _member = (Member)GetItem(holder.BindingAdapterPosition);

            var _viewHolder = holder as NewGroupChatDetailsViewHolder;

            // MEMBER LAYOUT
            if (_viewHolder.circleView != null)
            {
                // The circle colour follows the member type, so members of the same type share a
                // colour.
                _viewHolder.circleView.SetColor(CustomColors.UserTypeColor(_member.Type));
            }
            if (_viewHolder.textInitials != null)
            {
                // Initials and full name both come from Member helpers, so the two texts stay
                // consistent for the same member.
                _viewHolder.textInitials.Text = _member.GetCapitalLetters();
            }
            if (_viewHolder.textFullName != null)
            {
                _viewHolder.textFullName.Text = _member.GetFullName();
            }

            if (_viewHolder.viewMemberSeparator != null) {
                _viewHolder.viewMemberSeparator.SetBackgroundColor(CustomColors.GetTitleColor());
            }
        }

        internal class NewGroupChatDetailsViewHolder : MvxRecyclerViewHolder
        {
            public CircleView circleView;
            public TextView textInitials;
            public TextView textFullName;
            public AView.View viewMemberSeparator;

            /// <summary>
            /// An id missing from the layout leaves its field null, which binding checks before
            /// each use.
            /// </summary>
            public NewGroupChatDetailsViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
            {
                this.circleView = itemView.FindViewById<CircleView>(Resource.Id.circleView);
                this.textInitials = itemView.FindViewById<TextView>(Resource.Id.text_Initials);
                this.textFullName = itemView.FindViewById<TextView>(Resource.Id.text_Full_Name);
                this.viewMemberSeparator = itemView.FindViewById<AView.View>(Resource.Id.view_Member_Separator);
            }
        }
    }
}
