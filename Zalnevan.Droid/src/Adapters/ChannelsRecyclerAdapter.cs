/*
 * Binds a list of member channels into rows that work in two modes, news and chat, chosen on each
 * bind from the owning view's view model. Every row inflates one layout that holds all the blocks.
 * OnBindViewHolder switches each block's visibility from the mode and the channel kind, so only
 * the blocks that match show. The holder looks up its child views once when it is created and
 * reports taps, by layout position, to the adapter's ItemClick event.
 */
#region

using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core.Models;
using Zalnevan.Core;
using Zalnevan.Droid.Helpers;
using Microsoft.Extensions.Logging;
using static Android.App.ActionBar;
using Android.Graphics;
using static Zalnevan.Core.Constants;
using Android.Graphics.Drawables;
using Zalnevan.Core.Helpers;
using Zalnevan.Droid.Views;
using Resource = Zalnevan.Droid.Resource;
using Zalnevan.Core.ViewModels;
using System.Collections.ObjectModel;
#endregion

namespace Zalnevan.Droid.Adapters
{
    public class ChannelsRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The collection is held by reference, and ItemCount reads its Count live, so the row
        /// count is whatever the collection holds when RecyclerView asks.
        /// </summary>
        private readonly ObservableCollection<MemberChannel> mChannels;
        /// <summary>
        /// The owning screen: its view model decides the mode, and it is the Context used to
        /// resolve channel icons.
        /// </summary>
        private readonly ChannelsView mContext;


        public ChannelsRecyclerAdapter(ChannelsView view, ObservableCollection<MemberChannel> channels)
        {
            mChannels = channels;
            mContext = view;
        }

        /// <summary>
        /// Raised with the tapped row's layout position; with no handler attached, taps do nothing.
        /// </summary>
        public event EventHandler<int> ItemClick;
        public override int ItemCount => mChannels.Count;

        private void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The index comes from the holder's absolute adapter position, not from the position
            // argument.
            MemberChannel channel = mChannels[holder.AbsoluteAdapterPosition];
            var storyHolder = (ChannelViewHolder)holder;
            // The mode is decided on every bind, and every block below is set from it, so a
            // recycled row never keeps visibility left over from the other mode.
            var isNewsSection = mContext.ViewModel.IsShowingStories();
            var willShowNews = isNewsSection && channel.IsStudentSectionWildcard();
            // In news mode a student-section wildcard shows only the student block, an add-channel
            // wildcard shows only the wildcard block, and any other channel shows the stories
            // block.
            var willShowLayoutStories = isNewsSection && !channel.IsAddChannelWildcard() && !channel.IsStudentSectionWildcard();
            storyHolder.llayoutStudent.Visibility = willShowNews
                ? ViewStates.Visible
                : ViewStates.Gone;

            if (willShowNews)
            {
                storyHolder.textStudentName.Text = channel.Title;
            }

            storyHolder.llayoutStories.Visibility = willShowLayoutStories
                ? ViewStates.Visible
                : ViewStates.Gone;

            if (willShowLayoutStories)
            {
                var channelPictureDrawable = ImageHelper.GetChannelIcon(mContext, channel.DefaultPicture);
                storyHolder.imageChannelPicture.SetImageResource(channelPictureDrawable);
                // The text and colour are set on every bind because a recycled holder can still
                // carry another row's values.
                storyHolder.textGroupLastUpdate.Text = channel.LastUpdate.ToZalnevanWithTimeString();
                storyHolder.textChannelTitle.Text = channel.Title;
                storyHolder.textGroupLastUpdate.SetTextColor(CustomColors.GreyDarkColor);

                // Unread channels get a bold title; the Normal branch resets views that a previous
                // bind left bold.
                storyHolder.textChannelTitle.SetTypeface(
                    null,
                        channel.IsPendingRead()
                        ? TypefaceStyle.Bold
                        : TypefaceStyle.Normal);
            }


            storyHolder.llayoutWildcardChannel.Visibility = isNewsSection && channel.IsAddChannelWildcard()
                ? ViewStates.Visible
                : ViewStates.Gone;
            // The chat block shows on every row in chat mode, wildcards included, and is hidden on
            // every row in news mode.
            storyHolder.llayoutChat.Visibility = isNewsSection
                ? ViewStates.Gone
                : ViewStates.Visible;

            bool isChatSection = !isNewsSection;

            if (isChatSection)
            {
                bool isRoom = channel.IsIndividualChat();

                // This runs before the title is read, so whatever it does to the title shows in
                // the row.
                if (isRoom) channel.ResetIndividualChatTitleIfNecessary();

                storyHolder.textChatTitle.Text = channel.Title;
                storyHolder.textChatSubtitle.Text = channel.Subtitle;
                storyHolder.textLastUpdate.Text = channel.LastUpdate.ToZalnevanWithTimeString();
                // Individual chats tint the circle by the other party's type and show initials;
                // group chats tint it red and show the group picture instead.
                storyHolder.imageCircle.SetColorFilter(isRoom ? CustomColors.UserTypeColor(channel.TypeTalking) : CustomColors.RedColor);

                // Initials are written only for individual chats, and the view is hidden
                // otherwise, so stale initials never show.
                if (isRoom) storyHolder.textInitials.Text = channel.ReciverCapitalLetters;

                storyHolder.textInitials.Visibility = isRoom
                ? ViewStates.Visible
                : ViewStates.Gone;
                storyHolder.imageGroupChatPicture.Visibility = isRoom
                ? ViewStates.Gone
                : ViewStates.Visible;
                storyHolder.textChatTitle.SetTypeface(
                    null,
                        channel.IsPendingRead()
                        ? TypefaceStyle.Bold
                        : TypefaceStyle.Normal);
                storyHolder.textLastUpdate.SetTextColor(CustomColors.GreyDarkColor);

                // A null or empty subtitle collapses the line to Gone so it takes no space;
                // otherwise the text is set again, after the earlier assignment.
                if (!string.IsNullOrEmpty(channel.Subtitle))
                {
                    storyHolder.textChatSubtitle.Visibility = ViewStates.Visible;
                    storyHolder.textChatSubtitle.SetText(channel.Subtitle, TextView.BufferType.Normal);
                }
                else
                {
                    storyHolder.textChatSubtitle.Visibility = ViewStates.Gone;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passing parent with attachToRoot false applies the layout params of the XML root and
            // leaves attaching to RecyclerView.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.channels_detail, parent, false);
            return new ChannelViewHolder(view, OnClick);
        }

        /// <summary>
        ///     Stories ViewHolder
        /// </summary>
        private sealed class ChannelViewHolder : RecyclerView.ViewHolder
        {
            public LinearLayout llayoutStudent { get; private set; }
            public LinearLayout llayoutStories { get; private set; }
            public LinearLayout llayoutWildcardChannel { get; private set; }
            public LinearLayout llayoutChat { get; private set; }
            public TextView textStudentName { get; private set; }
            public TextView textChannelTitle { get; private set; }
            public TextView textGroupLastUpdate { get; private set; }
            public TextView textInitials { get; private set; }
            public TextView textChatTitle { get; private set; }
            public TextView textChatSubtitle { get; private set; }
            public TextView textLastUpdate { get; private set; }
            public ImageView imageChannelPicture { get; private set; }
            public ImageView imageCircle { get; private set; }
            public ImageView imageGroupChatPicture { get; private set; }

            public ChannelViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                llayoutStudent = itemView.FindViewById<LinearLayout>(Resource.Id.llayoutStudent);
                llayoutStories = itemView.FindViewById<LinearLayout>(Resource.Id.llayoutStories);
                llayoutWildcardChannel = itemView.FindViewById<LinearLayout>(Resource.Id.llayoutWildcardChannel);
                llayoutChat = itemView.FindViewById<LinearLayout>(Resource.Id.llayoutChat);
                // The student-name view is looked up by the textTitle id.
                textStudentName = itemView.FindViewById<TextView>(Resource.Id.textTitle);
                textChannelTitle = itemView.FindViewById<TextView>(Resource.Id.textChannelTitle);
                textGroupLastUpdate = itemView.FindViewById<TextView>(Resource.Id.textGroupLastUpdate);
                textInitials = itemView.FindViewById<TextView>(Resource.Id.textInitials);
                textChatTitle = itemView.FindViewById<TextView>(Resource.Id.textChatTitle);
                textChatSubtitle = itemView.FindViewById<TextView>(Resource.Id.textChatSubtitle);
                textLastUpdate = itemView.FindViewById<TextView>(Resource.Id.textLastUpdate);
                imageChannelPicture = itemView.FindViewById<ImageView>(Resource.Id.imageChannelPicture);
                imageCircle = itemView.FindViewById<ImageView>(Resource.Id.imageCircle);
                imageGroupChatPicture = itemView.FindViewById<ImageView>(Resource.Id.imageGroupChatPicture);
                // LayoutPosition is read at tap time rather than at creation, so the reported
                // index follows the row through recycling.
                itemView.Click += (sender, e) => { listener(LayoutPosition); };
            }
        }
    }
}
