// Stand-in for Silverlight's System.Windows.Media.Animation: Begin sets each animation's end value on
// its target; once the storyboard's duration has passed, the UI thread's timer raises Completed (each
// animation's, then the storyboard's); one that repeats forever never completes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum FillBehavior
    {
        HoldEnd,
        Stop
    }

    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public struct RepeatBehavior
    {
        private RepeatBehavior(bool forever, double count)
            : this()
        {
            IsForever = forever;
            Count = count;
            HasCount = !forever;
        }

        public RepeatBehavior(double count)
            : this(false, count)
        {
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(true, 0); }
        }

        public bool HasCount { get; private set; }

        public double Count { get; private set; }

        internal bool IsForever { get; private set; }

        internal static RepeatBehavior Parse(string text)
        {
            text = text.Trim();
            if (text == "Forever")
            {
                return Forever;
            }

            if (text.EndsWith("x", StringComparison.Ordinal))
            {
                return new RepeatBehavior(double.Parse(text.Substring(0, text.Length - 1), CultureInfo.InvariantCulture));
            }

            // Only "Forever" and a count such as "2.5x" are read here. Any other text, such as a
            // duration like "0:0:4" that Silverlight reads as repeating for that long, gives a
            // count of 1.
            return new RepeatBehavior(1);
        }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return FromTimeSpan(timeSpan);
        }

        internal static KeyTime Parse(string text)
        {
            return FromTimeSpan(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    public abstract class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    public sealed class CubicEase : EasingFunctionBase
    {
    }

    public sealed class QuadraticEase : EasingFunctionBase
    {
    }

    public sealed class SineEase : EasingFunctionBase
    {
    }

    public sealed class ExponentialEase : EasingFunctionBase
    {
        public double Exponent { get; set; }
    }

    public sealed class BackEase : EasingFunctionBase
    {
        public double Amplitude { get; set; }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public bool AutoReverse { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        public FillBehavior FillBehavior { get; set; }

        /// <summary>
        /// Only stored: Span ignores it, whereas Silverlight divides the timeline's length by it.
        /// Its default here is 0, not Silverlight's 1.
        /// </summary>
        public double SpeedRatio { get; set; }

        public event EventHandler Completed;

        internal DependencyObject Target { get; set; }

        internal string TargetName { get; set; }

        internal PropertyPath TargetProperty { get; set; }

        /// <summary>Its begin time, then its duration (an animation's is 1 s unless set), reversed and repeated.</summary>
        internal TimeSpan Span
        {
            get
            {
                TimeSpan once = Duration.HasTimeSpan ? Duration.TimeSpan : AutomaticDuration;
                double times = (AutoReverse ? 2 : 1) * (RepeatBehavior.HasCount ? RepeatBehavior.Count : 1);
                return (BeginTime ?? TimeSpan.Zero) + TimeSpan.FromTicks((long)(once.Ticks * times));
            }
        }

        internal virtual TimeSpan AutomaticDuration
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        internal virtual bool TryGetEndValue(out object value)
        {
            value = null;
            return false;
        }

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private readonly TimelineCollection children = new TimelineCollection();
        private int run;

        public TimelineCollection Children
        {
            get { return children; }
        }

        internal override TimeSpan AutomaticDuration
        {
            get { return children.Select(child => child.Span).DefaultIfEmpty(TimeSpan.Zero).Max(); }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        public static string GetTargetName(Timeline element)
        {
            return element.TargetName;
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.TargetProperty = path;
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return element.TargetProperty;
        }

        /// <summary>
        /// Unlike Silverlight, nothing moves over time. Each eligible child's end value is set at
        /// once, whatever its BeginTime, and only Completed waits for the span. A second Begin, or
        /// Stop, bumps run, so an earlier timer's Tick finds a stale run number and raises nothing.
        /// </summary>
        public void Begin()
        {
            int thisRun = ++run;
            bool forever = RepeatBehavior.IsForever;
            foreach (Timeline child in children)
            {
                forever |= child.RepeatBehavior.IsForever;
                if (!child.AutoReverse && child.FillBehavior == FillBehavior.HoldEnd)
                {
                    Apply(child);
                }
            }

            if (forever)
            {
                return;
            }

            var timer = new DispatcherTimer { Interval = Span };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                if (run != thisRun)
                {
                    return;
                }

                foreach (Timeline child in children.ToArray())
                {
                    child.RaiseCompleted();
                }

                RaiseCompleted();
            };
            timer.Start();
        }

        public void Stop()
        {
            // Silverlight's Stop also returns animated properties to their values from before
            // Begin. Here the values set by Apply stay, and only the pending Completed is dropped.
            run++;
        }

        /// <summary>
        /// The timer is not held, so Completed still comes once the span has passed, unlike
        /// Silverlight, which halts the clock until Resume.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Silverlight jumps to the end and raises Completed at once; here Completed still comes
        /// only from Begin's timer.
        /// </summary>
        public void SkipToFill()
        {
        }

        public void Seek(TimeSpan offset)
        {
        }

        private void Apply(Timeline child)
        {
            object value;
            if (child.TargetProperty == null || !child.TryGetEndValue(out value))
            {
                return;
            }

            object target = child.Target ?? Target;
            string name = child.TargetName ?? TargetName;
            if (target == null && name != null)
            {
                Markup.NameScope scope = child.XamlScope ?? XamlScope;
                object found;
                if (scope != null && scope.TryFind(name, out found))
                {
                    target = found;
                }
            }

            // Silverlight throws from Begin when a target name cannot be resolved; here the child
            // is skipped silently.
            if (target == null)
            {
                return;
            }

            try
            {
                SetPath(target, child.TargetProperty.Path, value);
            }
            catch (Exception)
            {
                // A path this stand-in cannot follow leaves the target as it is; nothing is drawn.
            }
        }

        /// <summary>Follows "Opacity" or "(UIElement.RenderTransform).(CompositeTransform.TranslateY)".</summary>
        private static void SetPath(object target, string path, object value)
        {
            var parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] == '(')
                {
                    depth++;
                }
                else if (path[i] == ')')
                {
                    depth--;
                }
                else if (path[i] == '.' && depth == 0)
                {
                    parts.Add(path.Substring(start, i - start));
                    start = i + 1;
                }
            }

            parts.Add(path.Substring(start));
            object current = target;
            for (int i = 0; i < parts.Count && current != null; i++)
            {
                string part = parts[i].Trim('(', ')');
                int index = -1;
                int bracket = part.IndexOf('[');
                if (bracket >= 0)
                {
                    index = int.Parse(part.Substring(bracket + 1, part.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
                    part = part.Substring(0, bracket);
                }

                int dot = part.LastIndexOf('.');
                string propertyName = dot >= 0 ? part.Substring(dot + 1) : part;
                PropertyInfo property = current.GetType().GetProperty(propertyName);
                if (property == null)
                {
                    return;
                }

                if (i == parts.Count - 1 && index < 0)
                {
                    object converted;
                    if (XamlValues.TryConvertValue(value, property.PropertyType, out converted))
                    {
                        property.SetValue(current, converted);
                    }

                    return;
                }

                current = property.GetValue(current);
                if (index >= 0)
                {
                    current = ((System.Collections.IList)current)[index];
                }
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        public double? By { get; set; }

        public EasingFunctionBase EasingFunction { get; set; }

        internal override bool TryGetEndValue(out object value)
        {
            // With only By set, Silverlight ends at the property's current value plus By. Here
            // that case gives no end value, so Apply leaves the target unchanged.
            value = To.HasValue ? To.Value : (From.HasValue && By.HasValue ? From.Value + By.Value : (object)null);
            return value != null;
        }
    }

    public sealed class ColorAnimation : Timeline
    {
        public Color? From { get; set; }

        public Color? To { get; set; }

        public EasingFunctionBase EasingFunction { get; set; }

        internal override bool TryGetEndValue(out object value)
        {
            value = To;
            return To.HasValue;
        }
    }

    public sealed class PointAnimation : Timeline
    {
        public Point? From { get; set; }

        public Point? To { get; set; }

        internal override bool TryGetEndValue(out object value)
        {
            value = To;
            return To.HasValue;
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }

        public KeyTime KeyTime { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingFunctionBase EasingFunction { get; set; }
    }

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DoubleKeyFrameCollection : List<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }

        /// <summary>
        /// The last frame in list order gives the end value, where Silverlight takes the frame with
        /// the latest KeyTime. The length is also the inherited 1 s, not the last KeyTime as in
        /// Silverlight.
        /// </summary>
        internal override bool TryGetEndValue(out object value)
        {
            value = keyFrames.Count > 0 ? (object)keyFrames[keyFrames.Count - 1].Value : null;
            return value != null;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }

        public KeyTime KeyTime { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : List<ObjectKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        private readonly ObjectKeyFrameCollection keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }

        internal override bool TryGetEndValue(out object value)
        {
            value = keyFrames.Count > 0 ? keyFrames[keyFrames.Count - 1].Value : null;
            return keyFrames.Count > 0;
        }
    }
}
