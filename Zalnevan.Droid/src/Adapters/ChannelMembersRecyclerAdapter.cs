/*
 * Binds rows of a channel's member list through MvvmCross, then sets a few views by hand from the
 * row's Member. The adapter gives each holder its own binding context and lets the base class bind
 * the item. Afterwards it overwrites the name, related names, type icon and separator colour. The
 * activity passed in is kept only to resolve icons.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Helpers;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Zalnevan.Droid.Adapters
{
	public class ChannelMembersRecyclerAdapter : MvxRecyclerAdapter
	{
        private readonly MvxActivity mContext;

        public ChannelMembersRecyclerAdapter(MvxActivity view, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
		{
            mContext = view;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// A new binding context for each holder is built from the parent's context and the
			// adapter's shared inflater holder, which keeps one row's bindings apart from
			// another's.
			var bindingContext = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);
            var view = InflateViewForHolder(parent, viewType, bindingContext);

			return new ChannelMemberViewHolder(view, bindingContext);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// The base call runs first, so the MvvmCross bindings are applied before the manual
			// assignments below, which then win for the views they touch.
			base.OnBindViewHolder(holder, position);
			// The item is cast directly, so an item that is not a Member throws here; the holder's
			// BindingAdapterPosition is used instead of the position argument.
			var member = (Member)GetItem(holder.BindingAdapterPosition);
			var viewHolder = holder as ChannelMemberViewHolder;
			// All manual binding is skipped when the layout has no member container; each child
			// view is then null-checked on its own.
			if (viewHolder.linearLayoutMember != null)
			{
				if (viewHolder.textMemberName != null)
				{
                    viewHolder.textMemberName.SetText(member.FullNameWithCommas, TextView.BufferType.Normal);
				}

				if (viewHolder.textRelatedMembers != null)
				{
                    viewHolder.textRelatedMembers.Visibility = !string.IsNullOrEmpty(member.RelatedSonsNames) ? ViewStates.Visible : ViewStates.Gone;
                    viewHolder.textRelatedMembers.SetText(member.RelatedSonsNames, TextView.BufferType.Normal);
				}


				if (viewHolder.imageMemberType != null)
				{
                    viewHolder.imageMemberType.SetImageResource(
                        ImageHelper.GetDrawableIcon(mContext, Converters.ConvertUserTypeToIcon(member)));
					viewHolder.imageMemberType.SetColorFilter(CustomColors.GreyDarkColor);
				}

				if (viewHolder.viewMemberSeparator != null)
				{
					viewHolder.viewMemberSeparator.SetBackgroundColor(CustomColors.GetTitleColor());
				}
			}
		}

		internal class ChannelMemberViewHolder : MvxRecyclerViewHolder
		{
			public LinearLayout linearLayoutMember;
			public TextView textMemberName;
			public TextView textRelatedMembers;
			public ImageView imageMemberType;
			public CheckBox checkMember;
			public View viewMemberSeparator;

			public ChannelMemberViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
			{
				this.linearLayoutMember = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout_Member);
				this.textMemberName = itemView.FindViewById<TextView>(Resource.Id.text_Member_Name);
				this.textRelatedMembers = itemView.FindViewById<TextView>(Resource.Id.text_Related_Members);
				this.imageMemberType = itemView.FindViewById<ImageView>(Resource.Id.image_Member_Type);
				this.checkMember = itemView.FindViewById<CheckBox>(Resource.Id.checkBox_Member);
				this.viewMemberSeparator = itemView.FindViewById<View>(Resource.Id.view_Member_Separator);
			}
		}
	}
}
