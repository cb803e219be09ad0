/*
 * Shows channel icon names through MvvmCross binding, then sets each row's image by treating the
 * item's string form as a drawable name. Each holder gets its own binding context built from the
 * adapter's layout inflater holder. The owning screen is the Context used to resolve drawable
 * names.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Views.LoginSignup;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;

namespace Zalnevan.Droid.Adapters
{
    public class ChooseChannelIconRecyclerAdapter : MvxRecyclerAdapter
    {       
        private readonly ChooseChannelIconView mContext;

        public ChooseChannelIconRecyclerAdapter(ChooseChannelIconView view, IMvxAndroidBindingContext bindingContext)
                : base(bindingContext)
        {
            mContext = view;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // Each holder gets its own binding context, so each row binds its own item.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new ChooseChannelIconViewHolder(InflateViewForHolder(
                parent,
                viewType,
                bindingContext),
            bindingContext);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base bind runs first, and the picture is then set over the bound layout.
            base.OnBindViewHolder(holder, position);
            // The item is turned into a string with ToString and used as the icon name; the index
            // comes from the holder's binding adapter position.
            string item =  GetItem(holder.BindingAdapterPosition).ToString();

            ImageView imageView = holder.ItemView.FindViewById<ImageView>(Resource.Id.imageChannelPicture);
            {
                // The null-conditional skips rows whose layout has no imageChannelPicture view.
                imageView?.SetImageResource(ImageHelper.GetDrawableIcon(mContext, item));
            }
        }

        internal class ChooseChannelIconViewHolder : MvxRecyclerViewHolder
        {
            public ChooseChannelIconViewHolder(View itemView, IMvxAndroidBindingContext context)
                : base(itemView, context)
            {
            }
        }
    }
}
