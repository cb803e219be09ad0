/*
 * Lists members for starting a chat, where a wildcard member is shown as a "new group chat" row
 * and every other member as a member row. Each holder gets its own MvvmCross binding context, and
 * OnBindViewHolder first lets the base adapter apply its bindings, then sets texts, icons and
 * colours by hand. Every row layout holds both sub-layouts; binding shows one and hides the other
 * with Gone, based on IsNewGroupWildcard. The view passed to the constructor serves as the context
 * for resolving member-type icons.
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
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using AView = Android.Views;

namespace Zalnevan.Droid.Adapters
{
    public class NewChatMembersRecyclerAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// Used as the Android context when ImageHelper looks up the drawable for a member's type
        /// icon.
        /// </summary>
        private readonly NewIndividualChatView mContext;

        public NewChatMembersRecyclerAdapter(NewIndividualChatView view, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            mContext = view;
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // A fresh binding context per holder, built from the parent's context and the
            // adapter's shared inflater holder, so each row binds on its own.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            return new NewChatMemberViewHolder(this.InflateViewForHolder(parent, viewType, bindingContext), bindingContext);
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            // Base binding runs first, then the manual settings below are applied on top of it.
            base.OnBindViewHolder(holder, position);

            // Items must be Member instances; the position is read from the holder rather than
            // from the position argument.
            Member _member = (Member)GetItem(holder.BindingAdapterPosition);
            // This one flag decides which of the two sub-layouts the row shows.
            bool addGroupChatVisibility = _member.IsNewGroupWildcard();

            // Holders come from OnCreateViewHolder, so the as-cast yields a
            // NewChatMemberViewHolder.
            var _viewHolder = holder as NewChatMemberViewHolder;

            // ADD NEW GROUP CHAT LAYOUT
            if (_viewHolder.linearLayoutAddGroupChat != null)
            {
                // Visible for the wildcard and Gone otherwise, so the hidden section takes no
                // space; the member section below gets the opposite value.
                _viewHolder.linearLayoutAddGroupChat.Visibility = addGroupChatVisibility ? ViewStates.Visible : ViewStates.Gone;

                if (addGroupChatVisibility)
                {
                    if (_viewHolder.textAddGroupChatTitle != null)
                    {
                        // The title comes from a translation key, so it follows the current
                        // language.
                        _viewHolder.textAddGroupChatTitle.SetText(TranslationManager.Translate("chat.new.group"), TextView.BufferType.Normal);
                    }
                    if (_viewHolder.imageCircle != null)
                    {
                        _viewHolder.imageCircle.SetColorFilter(CustomColors.RedColor);
                    }
                    if (_viewHolder.viewAddGroupChatSeparator != null) {
                        _viewHolder.viewAddGroupChatSeparator.SetBackgroundColor(CustomColors.GetTitleColor());
                    }
                }
            }

            // MEMBER LAYOUT
            if (_viewHolder.linearLayoutMember != null)
            {
                _viewHolder.linearLayoutMember.Visibility = !addGroupChatVisibility ? ViewStates.Visible : ViewStates.Gone;

                if (!addGroupChatVisibility)
                {
                    if (_viewHolder.textMemberName != null)
                    {
                        _viewHolder.textMemberName.SetText(_member.FullNameWithCommas, TextView.BufferType.Normal);
                    }
                    if (_viewHolder.textRelatedMembers != null)
                    {
                        // Hidden when there are no related names, so null or "" gives Gone; the
                        // text is still set either way.
                        _viewHolder.textRelatedMembers.Visibility = !String.IsNullOrEmpty(_member.RelatedSonsNames) ? ViewStates.Visible : ViewStates.Gone;
                        _viewHolder.textRelatedMembers.SetText(_member.RelatedSonsNames, TextView.BufferType.Normal);
                    }
                    if (_viewHolder.imageMemberType != null)
                    {
                        // The icon id is resolved from the member's type through the view's
                        // context, then tinted.
                        _viewHolder.imageMemberType.SetImageResource(ImageHelper.GetDrawableIcon(mContext, _member.ConvertUserTypeToIcon()));
                        _viewHolder.imageMemberType.SetColorFilter(CustomColors.GetSolidColor(0x555555));
                    }
                    if (_viewHolder.viewMemberSeparator != null) {
                        _viewHolder.viewMemberSeparator.SetBackgroundColor(CustomColors.GetTitleColor());
                    }
                }
            }
        }

        internal class NewChatMemberViewHolder : MvxRecyclerViewHolder
        {
            public LinearLayout linearLayoutAddGroupChat;
            public TextView textAddGroupChatTitle;
            public ImageView imageCircle;
            public AView.View viewAddGroupChatSeparator;

            public LinearLayout linearLayoutMember;
            public TextView textMemberName;
            public TextView textRelatedMembers;
            public ImageView imageMemberType;
            public AView.View viewMemberSeparator;

            /// <summary>
            /// Views are looked up once per holder; an id missing from the inflated layout leaves
            /// its field null, which is why binding checks each one before use.
            /// </summary>
            public NewChatMemberViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
            {
                this.linearLayoutAddGroupChat = itemView.FindViewById<LinearLayout>(Resource.Id.linear_Add_Group_Chat);
                this.textAddGroupChatTitle = itemView.FindViewById<TextView>(Resource.Id.text_Add_Group_Chat_Title);
                this.imageCircle = itemView.FindViewById<ImageView>(Resource.Id.image_Circle);
                this.viewAddGroupChatSeparator = itemView.FindViewById<AView.View>(Resource.Id.view_Add_Group_Chat_Separator);

                this.linearLayoutMember = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout_Member);
                this.textMemberName = itemView.FindViewById<TextView>(Resource.Id.text_Member_Name);
                this.textRelatedMembers = itemView.FindViewById<TextView>(Resource.Id.text_Related_Members);
                this.imageMemberType = itemView.FindViewById<ImageView>(Resource.Id.image_Member_Type);
                this.viewMemberSeparator = itemView.FindViewById<AView.View>(Resource.Id.view_Member_Separator);
            }
        }
    }
}
