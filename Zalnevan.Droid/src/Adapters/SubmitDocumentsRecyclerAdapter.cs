/*
 * Lists documents for a task submission, where a wildcard document stands for an "add document"
 * row and every other item is a document row with a remove button. Binding toggles the two
 * sub-layouts and the separator, then wires clicks: the add image calls the view's ShowSelector,
 * and the remove image calls RemoveFromList with the document bound to that row. The adapter only
 * forwards these requests, and SubmitTaskView carries out the adding and removing.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views.Modals;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static Android.Views.View;

namespace Zalnevan.Droid.Adapters
{
    public class SubmitDocumentsRecyclerAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// Receives both the add request and each remove request.
        /// </summary>
        private readonly SubmitTaskView mContext;

        public SubmitDocumentsRecyclerAdapter(SubmitTaskView view, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            mContext = view;
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            return new SubmitDocumentsViewHolder(this.InflateViewForHolder(parent, viewType, bindingContext), bindingContext);
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            Document _document = (Document)GetItem(holder.BindingAdapterPosition);

            SubmitDocumentsViewHolder _viewHolder = holder as SubmitDocumentsViewHolder;

            // Coloured on every bind, then hidden below when the row is the wildcard.
            _viewHolder.separator.SetBackgroundColor(CustomColors.GetTabBackgroundColor());

            if (_document.IsAddDocumentWildcard())
            {
                _viewHolder.llayoutDocument.Visibility = ViewStates.Gone;
                _viewHolder.llayoutAdd.Visibility = ViewStates.Visible;
                _viewHolder.separator.Visibility = ViewStates.Gone;

                // Unsubscribing first keeps a single handler when the same holder is bound again;
                // -= with the same method and target removes the earlier subscription, so one tap
                // calls ShowSelector once.
                _viewHolder.imageAddDocument.Click -= AddDocumentsOnClick;
                _viewHolder.imageAddDocument.Click += AddDocumentsOnClick;
            }
            else
            {
                _viewHolder.llayoutDocument.Visibility = ViewStates.Visible;
                _viewHolder.llayoutAdd.Visibility = ViewStates.Gone;
                _viewHolder.separator.Visibility = ViewStates.Visible;

                _viewHolder.textDocument.Text = _document.GetDocumentName();
                // A new RemoveAction per bind captures this row's document, so a tap removes the
                // document shown now, not one from an earlier bind of this holder.
                _viewHolder.removeImage.SetOnClickListener(null);
                _viewHolder.removeImage.SetOnClickListener(new RemoveAction(mContext, _document));
            }
        }

        /// <summary>
        /// Only hands the request to the view; the adapter itself adds nothing.
        /// </summary>
        protected void AddDocumentsOnClick(object sender, EventArgs e)
        {
            mContext.ShowSelector();
        }

        internal class SubmitDocumentsViewHolder : MvxRecyclerViewHolder
        {
            public LinearLayout llayoutAdd;
            public LinearLayout llayoutDocument;
            public TextView textDocument;
            public View separator;
            public ImageView imageAddDocument;
            public ImageView removeImage;

            /// <summary>
            /// These fields are used during binding without null checks, so the item layout must
            /// contain every one of these ids.
            /// </summary>
            public SubmitDocumentsViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
            {
                llayoutAdd = itemView.FindViewById<LinearLayout>(Resource.Id.llayout_add);
                llayoutDocument = itemView.FindViewById<LinearLayout>(Resource.Id.llayout_document);
                textDocument = itemView.FindViewById<TextView>(Resource.Id.text_document);
                separator = itemView.FindViewById<View>(Resource.Id.separator);
                imageAddDocument = itemView.FindViewById<ImageView>(Resource.Id.image_add_document);
                removeImage = itemView.FindViewById<ImageView>(Resource.Id.image_remove);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so Android can hold it as a click listener; it keeps the
        /// view and document fixed when it was created.
        /// </summary>
        public class RemoveAction : Java.Lang.Object , View.IOnClickListener {
            private readonly SubmitTaskView _context;
            private readonly Document _document;

            public RemoveAction(SubmitTaskView v, Document d) { 
                _context = v;
                _document = d;
            }

            public void OnClick(View v)
            {
                _context.RemoveFromList(_document);
            }
        }
    }
}
