// Stand-in for Silverlight's UIElement and FrameworkElement: properties in the dependency property
// store, routed events raised on the element (bubbling to parents), name scopes, resources,
// Loaded/Unloaded when an element enters or leaves the shown tree. Nothing is drawn; sizes are the
// set Width/Height, else the cell of a parent Grid or the parent's box, less the margin; the page
// 480 x 800.
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public static readonly DependencyProperty OpacityMaskProperty =
            DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);

        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);

        public static readonly DependencyProperty RenderTransformOriginProperty =
            DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);

        public static readonly DependencyProperty ClipProperty =
            DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);

        public static readonly DependencyProperty CacheModeProperty =
            DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), null);

        public static readonly DependencyProperty ProjectionProperty =
            DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);

        public static readonly RoutedEvent ManipulationStartedEvent = new RoutedEvent("ManipulationStarted");

        public static readonly RoutedEvent ManipulationDeltaEvent = new RoutedEvent("ManipulationDelta");

        public static readonly RoutedEvent ManipulationCompletedEvent = new RoutedEvent("ManipulationCompleted");

        internal UIElement visualParent;

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Brush OpacityMask
        {
            get { return (Brush)GetValue(OpacityMaskProperty); }
            set { SetValue(OpacityMaskProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)GetValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        public Geometry Clip
        {
            get { return (Geometry)GetValue(ClipProperty); }
            set { SetValue(ClipProperty, value); }
        }

        public CacheMode CacheMode
        {
            get { return (CacheMode)GetValue(CacheModeProperty); }
            set { SetValue(CacheModeProperty, value); }
        }

        public Projection Projection
        {
            get { return (Projection)GetValue(ProjectionProperty); }
            set { SetValue(ProjectionProperty, value); }
        }

        public Size DesiredSize { get; private set; }

        public Size RenderSize { get; private set; }

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> DoubleTap;

        public event EventHandler<GestureEventArgs> Hold;

        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event MouseButtonEventHandler MouseLeftButtonUp;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        /// <summary>
        /// Looks up the CLR event that has the routed event's name by reflection and ignores
        /// handledEventsToo. Bubbling here stops at the first handler that marks the event handled,
        /// so a handler added with true is not reached after that, unlike in Silverlight.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            GetType().GetEvent(routedEvent.Name).AddEventHandler(this, handler);
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            GetType().GetEvent(routedEvent.Name).RemoveEventHandler(this, handler);
        }

        /// <summary>
        /// Only takes the set Width/Height, or else the available size, with infinity read as 0. It
        /// calls no MeasureOverride and adds no margin or Min/Max clamp, all of which Silverlight's
        /// measure pass does.
        /// </summary>
        public void Measure(Size availableSize)
        {
            var element = this as FrameworkElement;
            double width = element != null && !double.IsNaN(element.Width) ? element.Width : availableSize.Width;
            double height = element != null && !double.IsNaN(element.Height) ? element.Height : availableSize.Height;
            DesiredSize = new Size(double.IsInfinity(width) ? 0 : width, double.IsInfinity(height) ? 0 : height);
        }

        /// <summary>
        /// Copies the rectangle's size into RenderSize without calling ArrangeOverride or taking
        /// off the margin, whereas Silverlight arranges through ArrangeOverride.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            RenderSize = new Size(finalRect.Width, finalRect.Height);
        }

        /// <summary>
        /// Does nothing here, and neither do InvalidateMeasure and InvalidateArrange, whereas
        /// Silverlight runs or schedules a layout pass.
        /// </summary>
        public void UpdateLayout()
        {
        }

        public void InvalidateMeasure()
        {
        }

        public void InvalidateArrange()
        {
        }

        /// <summary>
        /// Always a new identity translation, whatever the positions of the two elements, whereas
        /// Silverlight gives the transform between them.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new TranslateTransform();
        }

        /// <summary>
        /// Always true, whereas Silverlight returns false when capture cannot be taken, such as
        /// when the left button is not down or another element holds capture.
        /// </summary>
        public bool CaptureMouse()
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        /// <summary>
        /// Stand-in hook for the Host (call it on the UI thread): a finger tap on this element. The
        /// finger's touch starts a manipulation at the element's centre (ManipulationStarted here and
        /// on each parent until handled), then the tap focuses the nearest text box or button it is
        /// in, clicks the nearest enabled button or menu item it is in, then raises Tap here and on
        /// each parent until handled (a list item it is in is selected by that). A disabled control,
        /// and every element inside one, takes no input: the tap is refused (false) and raises nothing.
        /// </summary>
        public bool PerformTap()
        {
            for (UIElement e = this; e != null; e = e.visualParent)
            {
                var control = e as Control;
                if (control != null && !control.IsEnabled)
                {
                    return false;
                }
            }

            var sized = this as FrameworkElement;
            RaiseManipulationStarted(new ManipulationStartedEventArgs
            {
                ManipulationContainer = this,
                ManipulationOrigin = sized == null ? new Point(0, 0) : new Point(sized.ActualWidth / 2, sized.ActualHeight / 2)
            });

            for (UIElement e = this; e != null; e = e.visualParent)
            {
                var control = e as Control;
                if (control != null && (control is TextBox || control is PasswordBox || control is ButtonBase))
                {
                    control.Focus();
                    break;
                }
            }

            for (UIElement e = this; e != null; e = e.visualParent)
            {
                var target = e as IClickTarget;
                if (target != null)
                {
                    if (target.CanClick)
                    {
                        target.PerformClick();
                    }

                    break;
                }
            }

            RaiseTap(new GestureEventArgs());
            return true;
        }

        /// <summary>Stand-in hook for the Host: two taps in quick succession on this element.</summary>
        public void PerformDoubleTap()
        {
            Bubble(this, new GestureEventArgs(), e => e.DoubleTap);
        }

        /// <summary>Stand-in hook for the Host: a key pressed and released on this element.</summary>
        public void PerformKey(Key key, int platformKeyCode)
        {
            var down = new KeyEventArgs(key, platformKeyCode);
            Bubble(this, down, e => e.KeyDown);
            var up = new KeyEventArgs(key, platformKeyCode);
            Bubble(this, up, e => e.KeyUp);
        }

        internal void RaiseTap(GestureEventArgs args)
        {
            Bubble(this, args, e => e.Tap);
        }

        internal void RaiseGotFocus()
        {
            Bubble(this, new RoutedEventArgs(), e => e.GotFocus);
        }

        internal void RaiseLostFocus()
        {
            Bubble(this, new RoutedEventArgs(), e => e.LostFocus);
        }

        internal void RaiseManipulationStarted(ManipulationStartedEventArgs args)
        {
            Bubble(this, args, e => e.ManipulationStarted);
        }

        /// <summary>A tap bubbling up reached this element (from the given child).</summary>
        internal virtual void OnTapReached(GestureEventArgs args, UIElement fromChild)
        {
        }

        internal static void Bubble(UIElement start, RoutedEventArgs args, Func<UIElement, Delegate> handlerOf)
        {
            if (args.OriginalSource == null)
            {
                args.OriginalSource = start;
            }

            UIElement previous = null;
            for (UIElement e = start; e != null; e = e.visualParent)
            {
                Invoke(handlerOf(e), e, args);
                var gesture = args as GestureEventArgs;
                if (gesture != null && !gesture.Handled)
                {
                    e.OnTapReached(gesture, previous);
                }

                previous = e;

                if (args.IsHandled)
                {
                    break;
                }
            }
        }

        internal static void Invoke(Delegate handler, object sender, object args)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                handler.DynamicInvoke(sender, args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);

        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);

        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty MaxHeightProperty =
            DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(OnStyleChanged));

        /// <summary>
        /// There is no default here, so Language reads null, whereas Silverlight's default is an
        /// XmlLanguage for en-US.
        /// </summary>
        public static readonly DependencyProperty LanguageProperty =
            DependencyProperty.Register("Language", typeof(XmlLanguage), typeof(FrameworkElement), null);

        public static readonly DependencyProperty FlowDirectionProperty =
            DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);

        private ResourceDictionary resources;
        private bool isLive;
        private bool loadedRaised;

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public XmlLanguage Language
        {
            get { return (XmlLanguage)GetValue(LanguageProperty); }
            set { SetValue(LanguageProperty, value); }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)GetValue(FlowDirectionProperty); }
            set { SetValue(FlowDirectionProperty, value); }
        }

        /// <summary>
        /// Worked out on each read through Slot, so it has a value before any layout and ignores
        /// MinWidth and MaxWidth. Silverlight gives 0 until the element is arranged and keeps the
        /// size within those limits. Example: a parent 200 wide, no Width set and a margin of 10 on
        /// each side gives 200 - 10 - 10 = 180.
        /// </summary>
        public double ActualWidth
        {
            get { return Slot().Width; }
        }

        public double ActualHeight
        {
            get { return Slot().Height; }
        }

        public DependencyObject Parent
        {
            get { return visualParent; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new ResourceDictionary();
                }

                return resources;
            }

            set
            {
                resources = value;
            }
        }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event SizeChangedEventHandler SizeChanged;

        public event EventHandler LayoutUpdated;

        /// <summary>
        /// The element's box in its parent's: a Grid's child in its cell, any other child in its
        /// parent's box, an element with no parent at its natural size; then placed by Place.
        /// </summary>
        internal Rect Slot()
        {
            var parent = visualParent as FrameworkElement;
            var grid = parent as Grid;
            Rect box = parent == null ? new Rect(new Point(0, 0), NaturalSize)
                : grid != null ? grid.CellOf(this, new Size(grid.ActualWidth, grid.ActualHeight))
                : new Rect(0, 0, parent.ActualWidth, parent.ActualHeight);
            return Place(box);
        }

        /// <summary>The element's box in the one it is given: less its margin, or of its set
        /// Width/Height placed there by its alignment.</summary>
        internal Rect Place(Rect box)
        {
            Thickness margin = Margin;
            double width = Math.Max(0, box.Width - margin.Left - margin.Right);
            double height = Math.Max(0, box.Height - margin.Top - margin.Bottom);
            double x = box.X + margin.Left;
            double y = box.Y + margin.Top;
            if (!double.IsNaN(Width))
            {
                x += (width - Width) * (HorizontalAlignment == HorizontalAlignment.Left ? 0 : HorizontalAlignment == HorizontalAlignment.Right ? 1 : 0.5);
                width = Width;
            }

            if (!double.IsNaN(Height))
            {
                y += (height - Height) * (VerticalAlignment == VerticalAlignment.Top ? 0 : VerticalAlignment == VerticalAlignment.Bottom ? 1 : 0.5);
                height = Height;
            }

            return new Rect(x, y, width, height);
        }

        /// <summary>Size of an element with no size and no parent (the page's is the screen).</summary>
        internal virtual Size NaturalSize
        {
            get { return new Size(0, 0); }
        }

        internal ResourceDictionary ResourcesIfAny
        {
            get { return resources; }
        }

        /// <summary>The name scope this element is the root of (its XAML, or a template instance).</summary>
        internal NameScope OwnedScope { get; set; }

        /// <summary>An element that holds this one without it being a child (a context menu's owner).</summary>
        internal FrameworkElement LogicalOwner { get; set; }

        internal bool IsLive
        {
            get { return isLive; }
        }

        internal override DependencyObject InheritanceParent
        {
            get { return (DependencyObject)visualParent ?? LogicalOwner; }
        }

        /// <summary>The element's children: panel children, content, child, list containers.</summary>
        internal virtual IList<UIElement> ChildElements
        {
            get { return new UIElement[0]; }
        }

        /// <summary>The children, and an open context menu of this element.</summary>
        internal IList<UIElement> VisualChildren
        {
            get
            {
                IList<UIElement> children = ChildElements;
                ContextMenu menu = Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(this);
                if (menu == null || !menu.IsOpen)
                {
                    return children;
                }

                var all = new List<UIElement>(children);
                all.Add(menu);
                return all;
            }
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren()
        {
            foreach (UIElement child in VisualChildren)
            {
                yield return child;
            }

            foreach (FrameworkElement owned in OwnedElements())
            {
                yield return owned;
            }
        }

        internal IEnumerable<FrameworkElement> OwnedElements()
        {
            ContextMenu menu = Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(this);
            if (menu != null && !menu.IsOpen)
            {
                yield return menu;
            }
        }

        public object FindName(string name)
        {
            object found;
            if (OwnedScope != null && OwnedScope.TryFind(name, out found))
            {
                return found;
            }

            if (XamlScope != null && XamlScope.TryFind(name, out found))
            {
                return found;
            }

            for (UIElement e = visualParent; e != null; e = e.visualParent)
            {
                var element = e as FrameworkElement;
                if (element != null && element.OwnedScope != null && element.OwnedScope.TryFind(name, out found))
                {
                    return found;
                }
            }

            return FindInTree(this, name);
        }

        private static FrameworkElement FindInTree(FrameworkElement root, string name)
        {
            foreach (UIElement child in root.VisualChildren)
            {
                var element = child as FrameworkElement;
                if (element == null)
                {
                    continue;
                }

                if (element.Name == name)
                {
                    return element;
                }

                FrameworkElement below = FindInTree(element, name);
                if (below != null)
                {
                    return below;
                }
            }

            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return SetBindingCore(dp, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return GetBindingExpressionCore(dp);
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>Makes the element a child of this one (or takes it out with null).</summary>
        internal void AttachChild(UIElement child)
        {
            if (child == null)
            {
                return;
            }

            child.visualParent = this;
            var element = child as FrameworkElement;
            if (element != null)
            {
                element.OnInheritedValueChanged(DataContextProperty);
                element.SetLive(isLive && ChildIsShown(element));
            }
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child.visualParent != this)
            {
                return;
            }

            child.visualParent = null;
            var element = child as FrameworkElement;
            if (element != null)
            {
                element.SetLive(false);
                element.OnInheritedValueChanged(DataContextProperty);
            }
        }

        /// <summary>Marks this element and those below it as shown (or not), raising Loaded/Unloaded.</summary>
        internal void SetLive(bool live)
        {
            if (isLive != live)
            {
                isLive = live;
                if (live)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (isLive && !loadedRaised)
                        {
                            loadedRaised = true;
                            RefreshElementNameBindings();
                            OnLoadedCore();
                            if (Loaded != null)
                            {
                                Loaded(this, new RoutedEventArgs { OriginalSource = this });
                            }
                        }
                    });
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (!isLive && loadedRaised)
                        {
                            loadedRaised = false;
                            if (Unloaded != null)
                            {
                                Unloaded(this, new RoutedEventArgs { OriginalSource = this });
                            }
                        }
                    });
                }
            }

            foreach (UIElement child in VisualChildren)
            {
                var element = child as FrameworkElement;
                if (element != null)
                {
                    element.SetLive(live && ChildIsShown(element));
                }
            }
        }

        internal virtual bool ChildIsShown(FrameworkElement child)
        {
            return true;
        }

        internal virtual void OnLoadedCore()
        {
        }

        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var style = e.NewValue as Style;
            if (style != null)
            {
                style.ApplyTo((FrameworkElement)d);
            }
        }
    }
}
