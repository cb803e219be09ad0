/*
 * Shows a list of attachments as either a document row with its file name or an image thumbnail,
 * and reports taps through OnItemClick with the tapped position and attachment. OnCreateViewHolder
 * inflates each row, registers the adapter itself as the click listener and remembers the parent,
 * which OnClick later uses to find the tapped holder. OnBindViewHolder picks the row layout by
 * attachment type and, for images, starts a thumbnail load whose callbacks may arrive after
 * binding has finished. The adapter keeps the list it was given, so ChangeDataSource empties and
 * refills that same list object.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Square.Picasso;
using Zalnevan.Droid.CustomEventArgs;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Java.IO;

namespace Zalnevan.Droid.Adapters
{
	public class MultimediaRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter, View.IOnClickListener
	{
		public event EventHandler<AttachmentEventArgs> OnItemClick;
        /// <summary>
        /// The caller's own list, not a copy; ChangeDataSource clears and refills it in place, so
        /// the caller sees the change too.
        /// </summary>
        private readonly List<Attachment> _attachments;
        /// <summary>
        /// Overwritten on every OnCreateViewHolder call and read by OnClick, so a click can only be
        /// handled after at least one row has been created.
        /// </summary>
        private ViewGroup _parent;
        private Zalnevan.Droid.Extensions.AutofitRecyclerView _recyclerView { get; set; }

		public MultimediaRecyclerAdapter(List<Attachment> attachments, EventHandler<AttachmentEventArgs> onItemClick, Zalnevan.Droid.Extensions.AutofitRecyclerView recyclerView)
		{
			_attachments = attachments;
			OnItemClick += onItemClick;
            _recyclerView = recyclerView;
		}

		public override int ItemCount
		{
			get
			{
				// A null list counts as empty, so no rows are requested.
				if (_attachments == null)
					return 0;

				return _attachments.Count;
			}
		}

		public void OnClick(View v)
		{
			// GetChildViewHolder maps the tapped item view back to its holder; the cast assumes
			// _parent is the RecyclerView that created the rows.
			MultimediaViewHolder holder = (MultimediaViewHolder)((AndroidX.RecyclerView.Widget.RecyclerView)_parent).GetChildViewHolder(v);

			// The position is read at click time, so it reflects moves made after the item was
			// bound. While a data change is pending it is unknown, and the tap is let go.
			if (holder.BindingAdapterPosition == AndroidX.RecyclerView.Widget.RecyclerView.NoPosition)
				return;
			OnItemClick?.Invoke(this, new AttachmentEventArgs(holder.BindingAdapterPosition, _attachments[holder.BindingAdapterPosition]));
		}

		public void ChangeDataSource(bool imageMedia, List<Attachment> attachments)
		{
			// The list is emptied and the change announced first; when the argument is null the
			// adapter stays empty after this notification.
			_attachments.Clear();
			NotifyDataSetChanged();

			if (attachments != null)
			{
				_attachments.AddRange(attachments);
				NotifyDataSetChanged();
			}
		}

		internal class MultimediaViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
		{
			public ImageView Picture { get; private set; }
			public ProgressBar Progress;
			public TextView Document { get; private set; }
			public ImageView RightArrow;
			public ImageView ImageDocument { get; private set; }

			public MultimediaViewHolder(View itemView) : base(itemView)
			{
				Picture = itemView.FindViewById<ImageView>(Resource.Id.img_media);
				Progress = itemView.FindViewById<ProgressBar>(Resource.Id.media_progress);

				if (Progress != null)
				{
					// The spinner tint is applied once per holder here, not again on each bind.
					Progress.IndeterminateDrawable.SetColorFilter(CustomColors.GetSolidColor(14408667), PorterDuff.Mode.Multiply);
				}

				Document = itemView.FindViewById<TextView>(Resource.Id.text_document_name);
				RightArrow = itemView.FindViewById<ImageView>(Resource.Id.img_radio_button_check);
				ImageDocument = itemView.FindViewById<ImageView>(Resource.Id.image_document);
			}
		}

		/// <summary>
		/// Returns value so callers can test it, or false when view is null; a hidden view becomes
		/// Gone by default and Invisible when gone is false, so (v, false, false) leaves v unseen
		/// but still taking layout space.
		/// </summary>
		private static bool SetVisibility(View view, bool value, bool gone = true)
		{
			if (view == null)
				return false;

			view.Visibility = value ? ViewStates.Visible : gone ? ViewStates.Gone : ViewStates.Invisible;
			view.Invalidate();
			return value;
		}

		public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			_parent = parent;

			var itemView = AppInstance.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.item_media, parent, false);
			itemView.SetOnClickListener(this);

			return new MultimediaViewHolder(itemView);
		}

		public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, int position)
		{
			var holder = (MultimediaViewHolder)viewHolder;
			// The holder is marked not recyclable, so RecyclerView does not put it back in its
			// pool for reuse at another position.
			holder.IsRecyclable = false;

			// The index comes from the holder's BindingAdapterPosition rather than the position
			// argument.
			var attachment = _attachments[holder.BindingAdapterPosition];
			LinearLayout _llayoutThumbnails = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.llayout_thumbnails);
			LinearLayout _llayoutDocuments = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.llayout_documents);

			// Attachment types other than Document and Image match no case, and no view is
			// changed.
			switch (attachment.Type)
			{
				case (int)Enums.AttachmentType.Document:
					SetVisibility(_llayoutDocuments, true, true);
					SetVisibility(_llayoutThumbnails, false, true);

					if (holder.Document != null)
					{
						holder.Document.Text = attachment.FileName();
					}

					if (holder.RightArrow != null)
					{
						holder.RightArrow.SetColorFilter(CustomColors.GetSolidColor(10066329));
					}

					if(holder.ImageDocument != null)
					{
						holder.ImageDocument.SetColorFilter(CustomColors.MainColor);
					}
					
					break;

				case (int)Enums.AttachmentType.Image:
					SetVisibility(_llayoutThumbnails, true, true);
					SetVisibility(_llayoutDocuments, false, true);
					holder.Picture.SetColorFilter(CustomColors.GetSolidColor(12303291));
					holder.Picture.SetImageResource(Resource.Drawable.img_placeholder_wh);
					// The attachment Guid is stored as a tag so the local-file callback can check,
					// when it finally runs, that the view still shows this attachment.
					holder.Picture.SetTag(Resource.Id.img_media, attachment.Guid);
					holder.Picture.Visibility = ViewStates.Visible;

					// Local thumbnail image
					LocalFilesHelper.ObtainLocalThumbnailFileFromAttachment(attachment, (string filePath, string guid) =>
					{
						// Any exception, including a missing tag, is swallowed and the placeholder
						// image stays.
						try
						{
							File file = new File(filePath);
							bool isBitmapValid = file.Exists();
							bool isAttachmentTheSame = holder.Picture.GetTag(Resource.Id.img_media).ToString() == attachment.Guid;

							if (isBitmapValid && isAttachmentTheSame)
							{
								// Clearing the filter removes the placeholder tint so the loaded
								// thumbnail shows in its own colours.
								holder.Picture.SetColorFilter(null);
								Picasso.Get().Load(file).Into(holder.Picture);
							}
						}
						catch (System.Exception)
						{

						}

					}, (string fileUrl, string guid) =>
					{
						try
						{
							holder.Picture.SetColorFilter(null);
							Picasso.Get().Load(fileUrl).Into(holder.Picture);
						}
						catch (System.Exception)
						{

						}

					});
					break;
			}

		}
    }
}
