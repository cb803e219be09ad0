/*
 * Shows image attachments held by an ImageDetailViewModel as bound rows whose pictures are filled
 * in through callbacks. The row count comes from the view model, and each bind asks it for the
 * thumbnail at that position. It passes three callbacks: one for a local file path, one for a
 * remote URL and one for raw bytes. Row taps reach OnItemClick as a PictureEventArgs that carries
 * the tapped position and false.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.CustomEventArgs;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views.Modals;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;


namespace Zalnevan.Droid.Adapters
{ 
    public class ImageDetailRecyclerAdapter : MvxRecyclerAdapter
    {
        private readonly ImageDetailViewModel _viewModel;
        private readonly ImageDetailView _view;

        public ImageDetailRecyclerAdapter(
            ImageDetailView view,
            ImageDetailViewModel viewModel,
            IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _viewModel = viewModel;
            _view = view;    
        }

        /// <summary>
        /// The count comes from the view model's attachments, not from the bound items source.
        /// </summary>
        public override int ItemCount => _viewModel.AttachmentCount();

        public event EventHandler<PictureEventArgs> OnItemClick;

        public void OnClick(int position)
        {
            // This adapter always passes false as the second argument.
            OnItemClick?.Invoke(this, new PictureEventArgs(position, false));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            return new ImageDetailViewHolder(InflateViewForHolder(
                    parent,
                    viewType,
                    bindingContext),
                    bindingContext,
                    OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Each callback captures this holder and writes into its Picture whenever the view
            // model invokes it.
            _viewModel.LoadThumbnailImageAttachmentForPosition(
                position,
                (path, guid) =>
                {
                    // A picture loads only while an activity is alive and the current one is an
                    // ImageDetailView; otherwise the result is dropped.
                    if (AppInstance.ActivityIsAlive() && AppInstance.CurrentActivity.GetType() == typeof(ImageDetailView))
                    {
                        try
                        {
                            var file = new Java.IO.File(path);

                            // If the file does not exist, nothing changes, visibility included.
                            if (file.Exists())
                            {
                                ((ImageDetailViewHolder)holder).Picture.Visibility = ViewStates.Visible;

                                Square.Picasso.Picasso.Get()
                                    .Load(file)
                                    .Into(((ImageDetailViewHolder)holder).Picture);
                            }
                        }
                        catch (Exception) { }
                    }
                },
                (url, guid) =>
                {
                    // The URL path uses the same activity check as the file path, but shows the
                    // picture without checking anything about the URL.
                    if (AppInstance.ActivityIsAlive() && AppInstance.CurrentActivity.GetType() == typeof(ImageDetailView))
                    {
                        try
                        {
                            ((ImageDetailViewHolder)holder).Picture.Visibility = ViewStates.Visible;

                            Square.Picasso.Picasso.Get()
                                .Load(url)
                                .Into(((ImageDetailViewHolder)holder).Picture);
                        }
                        catch (Exception) { }
                    }
                },
                (byteArray) =>
                {
                    // Raw bytes go to the screen's ShowImage together with this row's Picture.
                    _view.ShowImage(((ImageDetailViewHolder)holder).Picture, byteArray); 
                }
                );
        }

        internal class ImageDetailViewHolder : MvxRecyclerViewHolder
        {
            public ImageView Picture { get; private set; }

            public ImageDetailViewHolder(View itemView, IMvxAndroidBindingContext context, Action<int> listener)
                : base(itemView, context)
            {
                // BindingAdapterPosition is read at tap time, so the index stays current after
                // recycling.
                itemView.Click += (sender, e) => listener(BindingAdapterPosition);
                Picture = itemView.FindViewById<ImageView>(Resource.Id.imageViewAttachment);

                // ClipToOutline exists only from Lollipop on, so it is set behind the version
                // check.
                if (ZalnevanUtils.IsLollipop())
                    Picture.ClipToOutline = true;

                this.DelayBind(() =>
                {
                });
            }
        }
    }
}
