/*
 * Builds the grid of media thumbnails shown inside one chat message. The constructor turns the
 * message's attachments into an ObservableCollection of MediaMetadata, preferring local
 * attachments over remote ones. OnCreateViewHolder inflates a single-picture or multi-picture cell
 * and stores the parent, which OnClick and OnBindViewHolder later cast to reach child holders and
 * an AutofitRecyclerView's measured widths. Binding exposes at most four cells, decodes local
 * bytes directly, and for remote attachments shows a tinted placeholder until a thumbnail callback
 * supplies a file path or URL for Picasso. Taps are routed back to the MessagesViewModel according
 * to media type.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using static Zalnevan.Core.Enums;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using System.Collections.ObjectModel;
using Square.Picasso;

namespace Zalnevan.Droid.Adapters;

public class MediaRecyclerAdapter : RecyclerView.Adapter, View.IOnClickListener
{
    /// <summary>
    /// Assigned in OnCreateViewHolder, which RecyclerView runs before a holder is bound or clicked,
    /// and later cast to RecyclerView and AutofitRecyclerView.
    /// </summary>
    private ViewGroup _parent;
    private readonly ChatMessage _chatMessage;
    /// <summary>
    /// Picks the cell layout, and when it equals Single it turns on the fixed square sizing in
    /// OnBindViewHolder.
    /// </summary>
    private readonly MessageMediaValues _messageMediaValues;
    /// <summary>
    /// Holds every attachment, including those beyond the four that ItemCount exposes; the total
    /// feeds the +N label.
    /// </summary>
    public ObservableCollection<MediaMetadata> MetadataCollection { get; private set; }
    private readonly MessagesViewModel _viewModel;

    public MediaRecyclerAdapter(MessagesViewModel viewModel,
        MessageMediaValues messageMediaValues, ChatMessage chatMessage,
        int messageAdapterPosition)
    {
        _viewModel = viewModel;
        _messageMediaValues = messageMediaValues;
        _chatMessage = chatMessage;
        MetadataCollection = new ObservableCollection<MediaMetadata>();
        // Local attachments take precedence: when any exist, remote attachments are not listed,
        // and every local one is typed as a picture. With neither kind, the collection stays empty
        // and ItemCount is 0.
        if (_chatMessage.HasLocalAttachments())
        {
            // Position records each item's index in display order, starting at 0.
            var position = 0;
            foreach (var document in _chatMessage.LocalAttachments)
            {
                var mediaMetadata = new MediaMetadata
                {
                    MediaType = MediaType.Picture,
                    Document = document,
                    Position = position++
                };
                MetadataCollection.Add(mediaMetadata);
            }
        }
        else if (_chatMessage.HasAttachments())
        {
            var position = 0;
            // Remote attachments keep the OrderedAttachments order and take their media type from
            // each attachment.
            foreach (var attachment in _chatMessage.OrderedAttachments)
            {
                var mediaMetadata = new MediaMetadata
                {
                    MediaType = attachment.GetMediaType(),
                    Attachment = attachment,
                    Position = position++
                };
                MetadataCollection.Add(mediaMetadata);
            }
        }
    }

    /// <summary>
    /// Caps the visible cells at four; for example, 6 attachments give 4 cells, and the fourth cell
    /// reads +2.
    /// </summary>
    public override int ItemCount
    {
        get
        {
            if (MetadataCollection.Count > 4) return 4;
            return MetadataCollection.Count;
        }
    }

    /// <summary>
    /// Finds the tapped view's holder through the stored parent. A picture opens the image viewer
    /// at that index, a document opens the document list, and any other media type does nothing.
    /// </summary>
    public void OnClick(View v)
    {
        var holder = (MediaViewHolder)((RecyclerView)_parent).GetChildViewHolder(v);
        var mediaType = MetadataCollection[holder.BindingAdapterPosition].MediaType;
        switch (mediaType)
        {
            case MediaType.Picture:
                _viewModel.ShowImages(_chatMessage, holder.BindingAdapterPosition);
                break;
            case MediaType.Document:
                _viewModel.ShowDocuments(_chatMessage);
                break;
        }
    }

    /// <summary>
    /// Returns value so a caller can show a view and branch on the result in one step; a null view
    /// is left alone and yields false. gone chooses Gone, which frees the space, over Invisible,
    /// which keeps it.
    /// </summary>
    private bool SetVisibility(View view, bool value, bool gone = true)
    {
        if (view == null) return false;
        if (value) view.Visibility = ViewStates.Visible;
        else
        {
            if (gone) view.Visibility = ViewStates.Gone;
            else view.Visibility = ViewStates.Invisible;
        }

        return value;
    }

    /// <summary>
    /// Every cell uses the one layout chosen by the message's media value, so viewType is ignored.
    /// Inflating with attachToRoot false leaves the attaching to RecyclerView, and the adapter
    /// itself is set as each cell's click listener.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        _parent = parent;
        var itemView = Zalnevan.AppInstance.CurrentActivity.LayoutInflater
            .Inflate(_messageMediaValues == MessageMediaValues.Single
                    ? Resource.Layout.row_chat_message_single_picture
                    : Resource.Layout.row_chat_message_media_picture,
                parent, false);
        itemView.SetOnClickListener(this);
        return new MediaViewHolder(itemView);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder allHolder, int position)
    {
        ImageView viewHolder;
        var holder = (MediaViewHolder)allHolder;
        // onlyOne means exactly one attachment in a Single message; that case uses the larger
        // Picture2x view instead of Picture.
        var onlyOne = MetadataCollection.Count == 1 && _messageMediaValues == MessageMediaValues.Single;
        // In Single mode, once the parent's widths are measured, cells of a multi-item message are
        // forced square: a 1080 px display gives 1080 / 2 - 150 = 390 px each way.
        if (_messageMediaValues == MessageMediaValues.Single &&
            ((AutofitRecyclerView)_parent).CurrentWidth != -1 &&
            ((AutofitRecyclerView)_parent).DisplaymetricsWidthPixels != 1)
        {
            var max = ((AutofitRecyclerView)_parent).DisplaymetricsWidthPixels / 2 - 150;
            if (!onlyOne)
            {
                holder.Picture.SetMinimumHeight(max);
                holder.Picture.SetMinimumWidth(max);
                holder.Picture.SetMaxHeight(max);
                holder.Picture.SetMaxWidth(max);
                holder.Picture.LayoutParameters.Height = max;
                holder.Picture.LayoutParameters.Width = max;
            }
        }

        // The item is indexed by BindingAdapterPosition, while position is still used for the
        // overflow label below.
        var mediaMetadata = MetadataCollection[holder.BindingAdapterPosition];
        var mediaType = mediaMetadata.MediaType;
        switch (mediaType)
        {
            case MediaType.Picture:
                // Exactly one of Picture and Picture2x is visible, matching onlyOne.
                SetVisibility(holder.Picture, !onlyOne);
                SetVisibility(holder.Picture2x, onlyOne);
                // Local media are decoded synchronously from the document's bytes. Clearing the
                // drawable first drops whatever the recycled view showed before.
                if (mediaMetadata.IsLocalMedia())
                {
                    var byteArray = mediaMetadata.Document.ByteArray;
                    if (onlyOne)
                    {
                        holder.Picture2x.SetImageDrawable(null);
                        holder.Picture2x.SetImageBitmap(
                            BitmapFactory.DecodeByteArray(byteArray, 0, byteArray.Length));
                    }
                    else
                    {
                        holder.Picture.SetImageDrawable(null);
                        holder.Picture.SetImageBitmap(
                            BitmapFactory.DecodeByteArray(byteArray, 0, byteArray.Length));
                    }
                }
                else
                {
                    // The chosen view is tagged with the attachment Guid. Both callbacks compare
                    // this tag with the guid they receive, so a recycled view that has since been
                    // rebound to another attachment is not overwritten.
                    viewHolder = (onlyOne) ? holder.Picture2x : holder.Picture;
                    viewHolder.SetTag(Resource.Id.Tag, mediaMetadata.Attachment.Guid);
                    // Until a thumbnail arrives, the view shows a placeholder tinted with the main
                    // color; each callback removes the tint before loading.
                    if (onlyOne)
                    {
                        holder.Picture2x.SetColorFilter(
                            CustomColors.MainColor);
                        holder.Picture2x.SetImageResource(Resource.Drawable.zalnevan_logo_grey_square);
                    }
                    else
                    {
                        holder.Picture.SetColorFilter(
                            CustomColors.MainColor);
                        holder.Picture.SetImageResource(Resource.Drawable.zalnevan_logo_grey_square);
                    }

                    // The first callback receives a local thumbnail path and loads it only if the
                    // file exists; the second receives a URL. Exceptions inside either callback
                    // are caught and discarded, leaving the placeholder in place.
                    LocalFilesHelper.ObtainLocalThumbnailFileFromAttachment(mediaMetadata.Attachment,
                            (filePath, guid) =>
                            {
                                try
                                {
                                    var file = new Java.IO.File(filePath);
                                    if (file.Exists() && (string)viewHolder.GetTag(Resource.Id.Tag) == guid)
                                    {
                                        if (onlyOne)
                                        {
                                            holder.Picture2x.SetColorFilter(null);
                                            Picasso.Get().Load(file).Into(holder.Picture2x);
                                        }
                                        else
                                        {
                                            holder.Picture.SetColorFilter(null);
                                            Picasso.Get().Load(file).Into(holder.Picture);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            },// Callback getting local file
                        (fileUrl, guid) =>
                            {
                                try
                                {
                                    if ((string)viewHolder.GetTag(Resource.Id.Tag) == guid)
                                    {
                                        if (onlyOne)
                                        {
                                            holder.Picture2x.SetColorFilter(null);
                                            Picasso.Get().Load(fileUrl).Into(holder.Picture2x);
                                        }
                                        else
                                        {
                                            holder.Picture.SetColorFilter(null);
                                            Picasso.Get().Load(fileUrl).Into(holder.Picture);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            });
                }

                break;
            // A document only swaps Picture's image for a folder icon; the visibility of Picture
            // and Picture2x is not changed here.
            case MediaType.Document:
                holder.Picture.SetImageResource(Resource.Drawable.folder_grey);
                break;
        }

        // The fourth cell (position 3) shows +N for the attachments beyond four and is dimmed to
        // 0.7 alpha. Every other cell resets alpha to 1, because views are recycled.
        if (SetVisibility(holder.MoreThanFour, position == 3 && MetadataCollection.Count > 4))
        {
            holder.MoreThanFour.Text = "+" + (MetadataCollection.Count - 4);
            holder.Picture.Alpha = 0.7f;
        }
        else holder.Picture.Alpha = 1;
    }

    /// <summary>
    /// Looks up each cell's views once when the holder is created. FindViewById returns null for
    /// views absent from the inflated layout, so Picture and Picture2x are null-checked, and
    /// outline clipping is set only when ZalnevanUtils.IsLollipop is true. The progress bar is
    /// hidden here and used nowhere else in this adapter.
    /// </summary>
    internal class MediaViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Picture;
        public ImageView Picture2x;
        public TextView MoreThanFour;
        public ProgressBar Progress;

        public MediaViewHolder(View itemView) : base(itemView)
        {
            Picture = itemView.FindViewById<ImageView>(Resource.Id.picture);
            if (Picture != null && ZalnevanUtils.IsLollipop()) Picture.ClipToOutline = true;
            Picture2x = itemView.FindViewById<ImageView>(Resource.Id.picture_2x);
            if (Picture2x != null && ZalnevanUtils.IsLollipop()) Picture2x.ClipToOutline = true;
            MoreThanFour = itemView.FindViewById<TextView>(Resource.Id.more_than_four);
            Progress = itemView.FindViewById<ProgressBar>(Resource.Id.progress);
            Progress.Visibility = ViewStates.Gone;
        }
    }
}
