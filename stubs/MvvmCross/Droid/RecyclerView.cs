// Stand-in for MvvmCross.DroidX.RecyclerView: a recycler view and adapter fed by ItemsSource, one bound holder per item, ItemClick.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView
{
    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        // The item layout can be given in the layout XML as MvxItemTemplate="@layout/name" (any namespace).
        public MvxRecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            var bindingContext = (context as IMvxBindingContextOwner)?.BindingContext as IMvxAndroidBindingContext
                ?? new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder);
            SetLayoutManager(new LinearLayoutManager(context));
            Adapter = new MvxRecyclerAdapter(bindingContext);
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            if (template != null) ItemTemplateId = context.Resources.GetIdentifier(template.Substring(template.IndexOf('/') + 1), "layout", context.PackageName);
        }

        // A new adapter takes over the items, the template and the click command of the one before.
        public MvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as MvxRecyclerAdapter;
            set
            {
                var previous = Adapter;
                if (previous != null && value != null)
                {
                    value.ItemTemplateId = previous.ItemTemplateId;
                    value.ItemClick = previous.ItemClick;
                    value.ItemsSource = previous.ItemsSource;
                }
                SetAdapter(value);
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set => Adapter.ItemTemplateId = value;
        }

        /// <summary>
        /// Only a click command exists here; MvvmCross's recycler view also offers ItemLongClick.
        /// </summary>
        public ICommand ItemClick
        {
            get => Adapter?.ItemClick;
            set => Adapter.ItemClick = value;
        }
    }

    public class MvxRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        private IEnumerable _itemsSource;
        private int _itemTemplateId;

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) { BindingContext = bindingContext; }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public ICommand ItemClick { get; set; }

        // A collection that reports changes lays the list out again at each change.
        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged observable) observable.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        public int ItemTemplateId
        {
            get => _itemTemplateId;
            set
            {
                _itemTemplateId = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _itemsSource == null ? 0 : _itemsSource is ICollection collection ? collection.Count : _itemsSource.Cast<object>().Count();

        public virtual object GetItem(int viewPosition)
            => _itemsSource is IList list ? list[viewPosition] : _itemsSource?.Cast<object>().ElementAt(viewPosition);

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext);
        }

        // Whoever made the holder, a tap on its row runs ItemClick on the item it shows, unless its maker handles the tap itself.
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is not MvxRecyclerViewHolder mvxHolder) return;
            mvxHolder.DataContext = GetItem(position);
            if (!mvxHolder.HasClickHandler) mvxHolder.Click += (sender, e) => ExecuteCommandOnItem(ItemClick, mvxHolder.DataContext);
        }

        /// <summary>
        /// The viewType is ignored, so every row inflates ItemTemplateId; MvvmCross can pick a
        /// layout per item through its item template selector.
        /// </summary>
        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
            => bindingContext.BindingInflate(ItemTemplateId, parent, false);

        protected virtual void ExecuteCommandOnItem(ICommand command, object itemDataContext)
        {
            if (command != null && itemDataContext != null && command.CanExecute(itemDataContext))
                command.Execute(itemDataContext);
        }

        /// <summary>
        /// Every change reloads the whole list here, where MvvmCross's adapter reports adds,
        /// removes, moves and replacements as item-range changes.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();
    }

    public class MvxRecyclerViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
            itemView.Click += (sender, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public event EventHandler Click;

        internal bool HasClickHandler => Click != null;
    }
}
