using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Clearer.Util
{
    /// <summary>
    /// Storyboard animations of an element's opacity and of the transforms that TransformUtil
    /// keeps on it. The end value is set as the element's own value before the animation runs
    /// and the animation does not hold it, so later sets through TransformUtil take effect. A
    /// callback runs on the storyboard's Completed.
    /// </summary>
    public class AnimationUtil
    {
        public static void translateY(UIElement element, double to, int milliseconds)
        {
            AnimationUtil.translateY(element, to, milliseconds, null);
        }

        public static void translateY(UIElement element, double to, int milliseconds, EventHandler completed)
        {
            CompositeTransform transform = TransformUtil.getCompositeTransform(element);
            AnimationUtil.animate(transform, CompositeTransform.TranslateYProperty, transform.TranslateY, to, milliseconds, completed, null);
        }

        public static void translateX(UIElement element, double from, double to, int milliseconds, EventHandler completed)
        {
            CompositeTransform transform = TransformUtil.getCompositeTransform(element);
            AnimationUtil.animate(transform, CompositeTransform.TranslateXProperty, from, to, milliseconds, completed, null);
        }

        public static void opacity(UIElement element, double to, int milliseconds)
        {
            AnimationUtil.opacity(element, to, milliseconds, null);
        }

        public static void opacity(UIElement element, double to, int milliseconds, EventHandler completed)
        {
            AnimationUtil.animate(element, UIElement.OpacityProperty, element.Opacity, to, milliseconds, completed, null);
        }

        /// <summary>
        /// Moves the element along Z: -600 is far back, 0 at rest, 70 lifted toward the viewer.
        /// </summary>
        public static void zoom(UIElement element, double z, int milliseconds)
        {
            AnimationUtil.zoom(element, z, milliseconds, null);
        }

        public static void zoom(UIElement element, double z, int milliseconds, EventHandler completed)
        {
            PlaneProjection projection = TransformUtil.getPlaneProjection(element);
            AnimationUtil.animate(projection, PlaneProjection.GlobalOffsetZProperty, projection.GlobalOffsetZ, z, milliseconds, completed, null);
        }

        /// <summary>
        /// Grows the element from 80 percent back to its size, bouncing that many times.
        /// </summary>
        public static void bounce(UIElement element, int bounces, int milliseconds)
        {
            CompositeTransform transform = TransformUtil.getCompositeTransform(element);
            BounceEase ease = new BounceEase();
            ease.Bounces = bounces;
            ease.EasingMode = EasingMode.EaseOut;

            element.RenderTransformOrigin = new Point(0.5, 0.5);
            AnimationUtil.animate(transform, CompositeTransform.ScaleXProperty, 0.8, 1, milliseconds, null, ease);
            AnimationUtil.animate(transform, CompositeTransform.ScaleYProperty, 0.8, 1, milliseconds, null, ease);
        }

        private static void animate(DependencyObject target, DependencyProperty property, double from, double to, int milliseconds, EventHandler completed, IEasingFunction ease)
        {
            target.SetValue(property, to);

            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            animation.FillBehavior = FillBehavior.Stop;
            animation.EasingFunction = ease;
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            if (completed != null)
            {
                storyboard.Completed += completed;
            }
            storyboard.Begin();
        }
    }
}
