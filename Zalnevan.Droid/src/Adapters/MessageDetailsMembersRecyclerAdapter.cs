/*
 * Binds the member list on a message's details screen. Each row has two mutually exclusive
 * sections. The member section holds an avatar circle, initials, full name, optional related names
 * and a type icon; the wildcard section replaces it for read or delivered wildcard entries and
 * shows only the entry's name. MvvmCross binds first in base.OnBindViewHolder, then the adapter
 * sets visibility, text and colors by hand on views looked up once per holder.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using Exception = System.Exception;

namespace Zalnevan.Droid.Adapters;

public class MessageDetailsMembersRecyclerAdapter : MvxRecyclerAdapter
{
    /// <summary>
    /// Activity used to resolve drawable resources for the member type icons.
    /// </summary>
    private readonly MvxActivity mContext;

    public MessageDetailsMembersRecyclerAdapter(MvxActivity view, IMvxAndroidBindingContext bindingContext) :
        base(bindingContext)
    {
        mContext = view;
    }

    /// <summary>
    /// Each holder gets its own binding context, built from the parent's context and the adapter's
    /// inflater holder, and the row is inflated for viewType through that context.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var bindingContext =
            new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder, string.Empty);
        return new MessageDetailsMemberViewHolder(InflateViewForHolder(parent, viewType, bindingContext),
            bindingContext);
    }

    /// <summary>
    /// Base binding runs first, so the manual settings below are applied on top of it. The item is
    /// read at BindingAdapterPosition and is cast to Member, so any other item type throws.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        base.OnBindViewHolder(holder, position);
        var member = (Member)GetItem(holder.BindingAdapterPosition);
        var viewHolder = holder as MessageDetailsMemberViewHolder;
        // Wildcard entries and real members are exclusive: exactly one of the two sections is
        // visible in each row.
        var visibleMember = !member.IsReadWildcard() && !member.IsDeliveredWildcard();

        viewHolder.linearLayoutMember.Visibility = visibleMember ? ViewStates.Visible : ViewStates.Gone;
        if (visibleMember)
        {
            viewHolder.viewCircle.SetColor(CustomColors.UserTypeColor(member.Type));
            viewHolder.textInitials.Text = member.GetCapitalLetters();
            viewHolder.textFullName.Text = member.GetFullName();
            // The related-names view is optional in the layout. When it exists, it shows only for
            // a non-empty RelatedSonsNames and collapses otherwise, so a recycled row does not
            // keep old text visible.
            if (viewHolder.textRelatedNames != null)
            {
                viewHolder.textRelatedNames.Visibility = ViewStates.Visible;
                if (!string.IsNullOrEmpty(member.RelatedSonsNames))
                    viewHolder.textRelatedNames.SetText(member.RelatedSonsNames, TextView.BufferType.Normal);
                else viewHolder.textRelatedNames.Visibility = ViewStates.Gone;
            }

            // The type icon is set only when the layout contains both the image and its container,
            // and it is tinted with a fixed solid color.
            if (viewHolder.imageMemberType != null && viewHolder.relativeLayoutTypeImage != null)
            {
                viewHolder.imageMemberType.SetImageResource(
                    ImageHelper.GetDrawableIcon(mContext, member.ConvertUserTypeToIcon()));
                viewHolder.imageMemberType.SetColorFilter(CustomColors.GetSolidColor(0xaaaaaa));
            }
        }

        // Every row, member or wildcard, gets the title color on its separator.
        viewHolder.viewMemberSeparator.SetBackgroundColor(CustomColors.GetTitleColor());

        var isWildCard = member.IsReadWildcard() || member.IsDeliveredWildcard();
        viewHolder.linearLayoutWildCard.Visibility = isWildCard ? ViewStates.Visible : ViewStates.Gone;
        if (isWildCard)
        {
            viewHolder.linearLayoutWildCard.SetBackgroundColor(
                CustomColors.GetSolidColor(0xf2f2f2));
            viewHolder.wildText.Text = member.Name;
        }
    }

    /// <summary>
    /// Fields mirror the row layout's view ids. Optional views, such as the related names, the type
    /// image and its container, may be null and are checked in OnBindViewHolder.
    /// </summary>
    internal class
        MessageDetailsMemberViewHolder : MvxRecyclerViewHolder // one for each cell / item. Also; contains binding logic
    {
        public LinearLayout linearLayoutMember;
        public CircleView viewCircle;
        public TextView textInitials;
        public TextView textFullName;
        public TextView textRelatedNames;
        public RelativeLayout relativeLayoutTypeImage;
        public ImageView imageMemberType;
        public View viewMemberSeparator;
        public LinearLayout linearLayoutWildCard;
        public TextView wildText;

        public MessageDetailsMemberViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView,
            context)
        {
            linearLayoutMember = ItemView.FindViewById<LinearLayout>(Resource.Id.row_message_details_member_linear);
            viewCircle = ItemView.FindViewById<CircleView>(Resource.Id.list_item_avatar);
            textInitials = ItemView.FindViewById<TextView>(Resource.Id.row_message_details_member_initials);
            textFullName = ItemView.FindViewById<TextView>(Resource.Id.row_message_details_member_full_name);
            textRelatedNames = ItemView.FindViewById<TextView>(Resource.Id.row_message_details_member_relatedsons);
            relativeLayoutTypeImage =
                ItemView.FindViewById<RelativeLayout>(
                    Resource.Id.row_message_details_member_type_image_relative);
            imageMemberType = ItemView.FindViewById<ImageView>(Resource.Id.row_message_details_member_type_image);
            viewMemberSeparator = ItemView.FindViewById<View>(Resource.Id.row_message_details_member_separator);
            linearLayoutWildCard =
                ItemView.FindViewById<LinearLayout>(Resource.Id.row_message_details_member_linear_wildcard);
            wildText = ItemView.FindViewById<TextView>(Resource.Id.row_message_details_member_wild_text);
        }
    }
}
