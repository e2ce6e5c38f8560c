// Stand-in for Silverlight's System.Windows.Controls base controls: Control (focus, fonts, brushes, its
// template built as its child when loaded, the default one from Themes/Generic.xaml),
// ContentControl/ContentPresenter (content shown directly or through its template), UserControl,
// panels (Grid, StackPanel, Canvas), Border, templates.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public enum SelectionMode
    {
        Single,
        Multiple,
        Extended
    }

    public enum ClickMode
    {
        Release,
        Press,
        Hover
    }

    /// <summary>A collection whose items become children of the owner element.</summary>
    public class PresentationFrameworkCollection<T> : Collection<T>
    {
        private readonly Action<T> added;
        private readonly Action<T> removed;

        internal PresentationFrameworkCollection(Action<T> added, Action<T> removed)
        {
            this.added = added;
            this.removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (added != null)
            {
                added(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            if (removed != null)
            {
                removed(item);
            }
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            if (removed != null)
            {
                removed(old);
            }

            if (added != null)
            {
                added(item);
            }
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            if (removed != null)
            {
                foreach (T item in old)
                {
                    removed(item);
                }
            }
        }
    }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        internal UIElementCollection(FrameworkElement owner)
            : base(owner.AttachChild, owner.DetachChild)
        {
        }
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);

        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));

        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Control), new PropertyMetadata(FontStretches.Normal));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), null);

        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), null);

        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        public static readonly DependencyProperty IsTabStopProperty =
            DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public static readonly DependencyProperty TabIndexProperty =
            DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));

        private ControlTemplate appliedTemplate;
        private UIElement templateRoot;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public bool IsTabStop
        {
            get { return (bool)GetValue(IsTabStopProperty); }
            set { SetValue(IsTabStopProperty, value); }
        }

        public int TabIndex
        {
            get { return (int)GetValue(TabIndexProperty); }
            set { SetValue(TabIndexProperty, value); }
        }

        protected object DefaultStyleKey { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public bool Focus()
        {
            return FocusManager.Focus(this);
        }

        /// <summary>
        /// Builds the template (or the default style's, from Themes/Generic.xaml of the assembly of the
        /// DefaultStyleKey type) as the control's visual child, then calls OnApplyTemplate.
        /// </summary>
        public bool ApplyTemplate()
        {
            if (Template == null)
            {
                ApplyDefaultStyle();
            }

            ControlTemplate template = Template;
            if (template == null || template == appliedTemplate)
            {
                return false;
            }

            appliedTemplate = template;
            DetachChild(templateRoot);
            templateRoot = template.Build(this) as UIElement;
            AttachChild(templateRoot);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object found;
            return templateRoot != null && templateRoot.XamlScope != null && templateRoot.XamlScope.TryFind(childName, out found)
                ? found as DependencyObject
                : null;
        }

        /// <summary>The root of the built template, or null.</summary>
        internal UIElement TemplateRoot
        {
            get { return templateRoot; }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return templateRoot != null ? new[] { templateRoot } : new UIElement[0]; }
        }

        internal override void OnLoadedCore()
        {
            ApplyTemplate();
        }

        private void ApplyDefaultStyle()
        {
            var key = DefaultStyleKey as Type;
            ResourceDictionary theme = key != null ? XamlLoader.GenericTheme(key.Assembly) : null;
            var style = theme != null ? theme[key] as Style : null;
            if (style != null)
            {
                style.ApplyTo(this);
            }
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control.IsEnabledChanged != null)
            {
                control.IsEnabledChanged(control, e);
            }
        }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentPropertyChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(OnTemplateChanged));

        private readonly ContentHost host;

        public ContentControl()
        {
            host = new ContentHost(this);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return host.Children; }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            control.host.Update(e.NewValue, control.ContentTemplate);
            control.OnContentChanged(e.OldValue, e.NewValue);
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            control.host.Update(control.Content, (DataTemplate)e.NewValue);
        }
    }

    /// <summary>Shows a content: the element itself, or its template built with the content as DataContext.</summary>
    internal sealed class ContentHost
    {
        private readonly FrameworkElement owner;
        private UIElement child;
        private DataTemplate builtFrom;

        internal ContentHost(FrameworkElement owner)
        {
            this.owner = owner;
        }

        internal IList<UIElement> Children
        {
            get { return child != null ? new[] { child } : new UIElement[0]; }
        }

        internal void Update(object content, DataTemplate template)
        {
            var element = content as UIElement;
            if (element != null)
            {
                Set(element);
                builtFrom = null;
                return;
            }

            // Content that is not an element and has no template shows nothing here. Silverlight's
            // content presenter shows such content as its ToString text in a TextBlock.
            if (template == null)
            {
                Set(null);
                builtFrom = null;
                return;
            }

            if (builtFrom != template || child == null)
            {
                Set(template.LoadContent() as UIElement);
                builtFrom = template;
            }

            var built = child as FrameworkElement;
            if (built != null)
            {
                if (content != null)
                {
                    built.DataContext = content;
                }
                else
                {
                    built.ClearValue(FrameworkElement.DataContextProperty);
                }
            }
        }

        private void Set(UIElement element)
        {
            if (ReferenceEquals(element, child))
            {
                return;
            }

            UIElement old = child;
            child = element;
            owner.DetachChild(old);
            owner.AttachChild(element);
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(OnContentPropertyChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(OnContentPropertyChanged));

        private readonly ContentHost host;

        public ContentPresenter()
        {
            host = new ContentHost(this);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return host.Children; }
        }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (ContentPresenter)d;
            presenter.host.Update(presenter.Content, presenter.ContentTemplate);
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentPropertyChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return Content != null ? new[] { Content } : new UIElement[0]; }
        }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            control.DetachChild(e.OldValue as UIElement);
            control.AttachChild(e.NewValue as UIElement);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        private readonly UIElementCollection children;

        protected Panel()
        {
            children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return children; }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return children; }
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public RowDefinition()
        {
            Height = new GridLength(1, GridUnitType.Star);
            MaxHeight = double.PositiveInfinity;
        }

        public GridLength Height { get; set; }

        /// <summary>
        /// MinHeight and MaxHeight are stored only: CellOf does not keep rows within them.
        /// Silverlight's Grid does.
        /// </summary>
        public double MinHeight { get; set; }

        public double MaxHeight { get; set; }

        /// <summary>
        /// Only a fixed height is reported; star and auto rows give 0 here. In Silverlight,
        /// ActualHeight is the height the row got in layout.
        /// </summary>
        public double ActualHeight
        {
            get { return Height.IsAbsolute ? Height.Value : 0; }
        }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star);
            MaxWidth = double.PositiveInfinity;
        }

        public GridLength Width { get; set; }

        /// <summary>
        /// MinWidth and MaxWidth are stored only: CellOf does not keep columns within them.
        /// Silverlight's Grid does.
        /// </summary>
        public double MinWidth { get; set; }

        public double MaxWidth { get; set; }

        /// <summary>
        /// Only a fixed width is reported; star and auto columns give 0 here. In Silverlight,
        /// ActualWidth is the width the column got in layout.
        /// </summary>
        public double ActualWidth
        {
            get { return Width.IsAbsolute ? Width.Value : 0; }
        }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);

        public static readonly DependencyProperty RowSpanProperty =
            DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public static readonly DependencyProperty ColumnSpanProperty =
            DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly RowDefinitionCollection rowDefinitions = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions
        {
            get { return rowDefinitions; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return columnDefinitions; }
        }

        /// <summary>
        /// Stored only. Silverlight's Grid draws dotted lines around its cells when this is true.
        /// </summary>
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static int GetRowSpan(FrameworkElement element)
        {
            return (int)element.GetValue(RowSpanProperty);
        }

        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }

        public static int GetColumnSpan(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnSpanProperty);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
        }

        /// <summary>
        /// The box of a child's cell (with its spans) in a grid of the given size: fixed rows and
        /// columns keep their size, auto ones take their children's set size, star ones share what
        /// is left.
        /// </summary>
        internal Rect CellOf(FrameworkElement child, Size size)
        {
            double[] columns = Tracks(columnDefinitions.Select(c => c.Width).ToList(), size.Width, true);
            double[] rows = Tracks(rowDefinitions.Select(r => r.Height).ToList(), size.Height, false);
            int column = Math.Min(GetColumn(child), columns.Length - 1);
            int row = Math.Min(GetRow(child), rows.Length - 1);
            return new Rect(
                columns.Take(column).Sum(),
                rows.Take(row).Sum(),
                columns.Skip(column).Take(GetColumnSpan(child)).Sum(),
                rows.Skip(row).Take(GetRowSpan(child)).Sum());
        }

        private double[] Tracks(IList<GridLength> lengths, double total, bool columns)
        {
            if (lengths.Count == 0)
            {
                return new[] { total };
            }

            var sizes = new double[lengths.Count];
            double stars = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                if (lengths[i].IsStar)
                {
                    stars += lengths[i].Value;
                    continue;
                }

                sizes[i] = lengths[i].IsAuto ? AutoSize(i, columns) : lengths[i].Value;
                total -= sizes[i];
            }

            for (int i = 0; i < sizes.Length; i++)
            {
                if (lengths[i].IsStar)
                {
                    sizes[i] = Math.Max(0, total) * lengths[i].Value / stars;
                }
            }

            return sizes;
        }

        /// <summary>An auto row or column: the largest set size (with margins) of the children in it alone.</summary>
        private double AutoSize(int track, bool columns)
        {
            double size = 0;
            foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
            {
                bool inTrack = columns
                    ? GetColumn(child) == track && GetColumnSpan(child) == 1
                    : GetRow(child) == track && GetRowSpan(child) == 1;
                double set = columns
                    ? child.Width + child.Margin.Left + child.Margin.Right
                    : child.Height + child.Margin.Top + child.Margin.Bottom;
                // Here a child with no set Width or Height adds nothing to an auto track.
                // Silverlight sizes the track by the child's measured desired size.
                if (inTrack && !double.IsNaN(set))
                {
                    size = Math.Max(size, set);
                }
            }

            return size;
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    [ContentProperty("Child")]
    public sealed class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(OnChildChanged));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);

        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        internal override IList<UIElement> ChildElements
        {
            get { return Child != null ? new[] { Child } : new UIElement[0]; }
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            border.DetachChild(e.OldValue as UIElement);
            border.AttachChild(e.NewValue as UIElement);
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's XAML as read, kept until an instance is built.</summary>
        internal Markup.TemplateContent Content { get; set; }

        /// <summary>Builds a new instance with its own name scope ({TemplateBinding} reads the templated parent).</summary>
        internal DependencyObject Build(DependencyObject templatedParent = null)
        {
            return Content != null ? Content.Build(templatedParent) : null;
        }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }
}

namespace System.Windows
{
    using System.Windows.Controls;

    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>Builds a new instance of the template's content, with its own name scope.</summary>
        public DependencyObject LoadContent()
        {
            return Build();
        }
    }
}
