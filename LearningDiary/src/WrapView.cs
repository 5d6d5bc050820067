/*
 * Repeats ItemTemplate for each item of ItemsSource and flows the resulting views in lines: rows
 * when Orientation is Horizontal, columns by default. Any change to the source, template or a
 * collection that raises change events rebuilds every child. Orientation and Spacing changes only
 * redo layout. Measuring and laying out share one pass, Arrange, so the size requested matches
 * where children are placed.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// Lays out one view per item of ItemsSource, made from ItemTemplate, wrapping to a new line
    /// (or column) when the next one does not fit.
    /// </summary>
    public class WrapView : Layout<View>
    {
        /// <summary>
        /// A new source moves the collection-change subscription from the old value to the new one
        /// and rebuilds.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(WrapView), null,
                propertyChanged: (b, o, n) => ((WrapView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(WrapView), null,
                propertyChanged: (b, o, n) => ((WrapView)b).Rebuild());

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(WrapView), StackOrientation.Vertical,
                propertyChanged: (b, o, n) => ((WrapView)b).InvalidateLayout());

        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(WrapView), 6d,
                propertyChanged: (b, o, n) => ((WrapView)b).InvalidateLayout());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Unsubscribing stops a replaced collection from rebuilding this view when it changes
            // later.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += ItemsChanged;
            Rebuild();
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        void Rebuild()
        {
            // Every change, whatever its kind, discards all children and recreates them, so views
            // are not reused between items.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                // A DataTemplateSelector chooses a template per item; a plain DataTemplate is used
                // for all items.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                // A ViewCell template is unwrapped to its View. Any other content must itself be a
                // View, or the cast throws.
                var view = content is ViewCell cell ? cell.View : (View)content;
                view.BindingContext = item;
                Children.Add(view);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint, heightConstraint, false);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, height, true, x, y);
        }

        /// <summary>
        /// "Along" runs in the flow direction (width when horizontal) and "across" runs between
        /// lines. With place false, this only sums sizes for OnMeasure. Example, horizontal, width
        /// 100, Spacing 6, three 40×20 children: they are placed at along 0 and 46; the third would
        /// end at 132, so it wraps to across 26. The result is Size(86, 46). With no visible
        /// children it is Size(0, 0).
        /// </summary>
        Size Arrange(double width, double height, bool place, double x = 0, double y = 0)
        {
            bool horizontal = Orientation == StackOrientation.Horizontal;
            double limit = horizontal ? width : height;
            double along = 0, across = 0, lineSize = 0, extent = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                // Each child is measured against the whole constraint, not the space left on the
                // line.
                var request = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                double childAlong = horizontal ? request.Width : request.Height;
                double childAcross = horizontal ? request.Height : request.Width;

                // A line wraps only when it already holds a child, so a child larger than the
                // limit still sits alone on its own line. An infinite limit never wraps.
                if (along > 0 && !double.IsInfinity(limit) && along + childAlong > limit)
                {
                    across += lineSize + Spacing;
                    along = 0;
                    lineSize = 0;
                }

                if (place)
                {
                    var bounds = horizontal
                        ? new Rectangle(x + along, y + across, request.Width, request.Height)
                        : new Rectangle(x + across, y + along, request.Width, request.Height);
                    LayoutChildIntoBoundingRegion(child, bounds);
                }

                along += childAlong + Spacing;
                lineSize = Math.Max(lineSize, childAcross);
                // Extent leaves out the spacing added after the last child of a line.
                extent = Math.Max(extent, along - Spacing);
            }

            double total = across + lineSize;
            return horizontal ? new Size(extent, total) : new Size(total, extent);
        }
    }
}
