/*
 * Fills each row of a channel's member list from the view model, drawing either a member card or a
 * wildcard placeholder row. The adapter asks the view model for the row count and for the Member
 * at each bound position. A nested holder caches the row's child views once at creation, so
 * binding only assigns values to them. A row's member card and wildcard block are switched as a
 * pair, so exactly one of them is visible after a bind with a non-null member.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views;

namespace Zalnevan.Droid.Adapters
{
	public class ChannelDetailsMembersRecyclerAdapter : RecyclerView.Adapter
	{
		private readonly ChannelDetailsView _channelDetailsView;
		private readonly ChannelDetailsViewModel _channelDetailsViewModel;

		public ChannelDetailsMembersRecyclerAdapter(ChannelDetailsView view, ChannelDetailsViewModel viewModel)
		{
			_channelDetailsView = view;
			_channelDetailsViewModel = viewModel;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// Inflates with attachToRoot false because RecyclerView attaches the item view itself;
			// passing the parent still lets the layout's own size parameters apply.
			return new ChannelDetailsMemberViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_channel_details_member, parent, attachToRoot: false));
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
            // Reads BindingAdapterPosition from the holder rather than the position argument, and
            // binds nothing when the view model returns null for it.
            Member member = _channelDetailsViewModel.GetMember(holder.BindingAdapterPosition);
            if (member != null)
            {
            	var viewHolder = holder as ChannelDetailsMemberViewHolder;
            	bool isWildCard = member.IsChannelDetailsWildcard();

                viewHolder.linearLayoutMember.Visibility = isWildCard ? ViewStates.Gone : ViewStates.Visible;

                if (!isWildCard)
                {
                    // Called before any field below is read, so the initials, name, related names
                    // and type icon come from the member after any refresh it performs.
                    member.RefreshInfoIfNecessary();
                    viewHolder.viewCircle.SetColor(CustomColors.UserTypeColor(member.Type));
                    viewHolder.textInitials.Text = member.GetCapitalLetters();
                    viewHolder.textFullName.Text = member.GetFullName();

                    // The optional child views are null-checked because FindViewById returns null
                    // when the inflated layout lacks that id; a null or empty RelatedSonsNames
                    // hides the line.
                    if (viewHolder.textRelatedNames != null)
                    {
                        viewHolder.textRelatedNames.Visibility =
                        !string.IsNullOrEmpty(member.RelatedSonsNames) ? ViewStates.Visible : ViewStates.Gone;
                        viewHolder.textRelatedNames.SetText(member.RelatedSonsNames, TextView.BufferType.Normal);
                    }

                    // The type icon is set only when both the icon and its container are present,
                    // and it is tinted a fixed grey whatever the member type, unlike the circle,
                    // which takes the type colour.
                    if (viewHolder.imageMemberType != null && viewHolder.relativeLayoutTypeImage != null)
                    {
                        viewHolder.imageMemberType.SetImageResource(
          ImageHelper.GetDrawableIcon(_channelDetailsView, Converters.ConvertUserTypeToIcon(member.Type)));
                        viewHolder.imageMemberType.SetColorFilter(CustomColors.GreyDarkColor);
                    }
                }

                // Runs for wildcard and member rows alike.
                viewHolder.viewMemberSeparator.SetBackgroundColor(CustomColors.GetTitleColor());
                viewHolder.linearLayoutWildCard.Visibility = isWildCard ? ViewStates.Visible : ViewStates.Gone;
            }
		}

		public override int ItemCount => _channelDetailsViewModel.OpenChannelManagerInstance.MembersCount();


		private sealed class ChannelDetailsMemberViewHolder : RecyclerView.ViewHolder
		{
			public View ItemView { get; set; }


			public LinearLayout linearLayoutMember;
			public CircleView viewCircle;
			public TextView textInitials;
			public TextView textFullName;
			public TextView textRelatedNames;
			public RelativeLayout relativeLayoutTypeImage;
			public ImageView imageMemberType;
			public View viewMemberSeparator;
			public LinearLayout linearLayoutWildCard;

			public ChannelDetailsMemberViewHolder(View itemView) : base(itemView)
			{
				ItemView = itemView;

				this.linearLayoutMember = ItemView.FindViewById<LinearLayout>(Resource.Id.linearLayout_Member);
				this.viewCircle = ItemView.FindViewById<CircleView>(Resource.Id.view_Circle);
				this.textInitials = ItemView.FindViewById<TextView>(Resource.Id.text_Initials);
				this.textFullName = ItemView.FindViewById<TextView>(Resource.Id.text_Member_Name);
				this.textRelatedNames = ItemView.FindViewById<TextView>(Resource.Id.text_Related_Members);
				this.relativeLayoutTypeImage = ItemView.FindViewById<RelativeLayout>(Resource.Id.relativeLayout_Member_Type);
				this.imageMemberType = ItemView.FindViewById<ImageView>(Resource.Id.image_Member_Type);
				this.viewMemberSeparator = ItemView.FindViewById<View>(Resource.Id.view_Member_Separator);
				this.linearLayoutWildCard = ItemView.FindViewById<LinearLayout>(Resource.Id.linearLayout_WildCard);
			}
		}
	}
}
