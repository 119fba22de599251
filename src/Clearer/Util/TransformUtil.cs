using System.Windows;
using System.Windows.Media;

namespace Clearer.Util
{
    /// <summary>
    /// Reads and sets an element's CompositeTransform (RenderTransform) and PlaneProjection
    /// (Projection); each is created the first time an element that has none is touched.
    /// </summary>
    public class TransformUtil
    {
        // ------ Transforms ------
        public static CompositeTransform getCompositeTransform(UIElement element)
        {
            CompositeTransform transform = element.RenderTransform as CompositeTransform;
            if (transform == null)
            {
                transform = new CompositeTransform();
                element.RenderTransform = transform;
            }

            return transform;
        }

        public static PlaneProjection getPlaneProjection(UIElement element)
        {
            PlaneProjection projection = element.Projection as PlaneProjection;
            if (projection == null)
            {
                projection = new PlaneProjection();
                element.Projection = projection;
            }

            return projection;
        }

        // ------ Getters ------
        public static double getTranslateX(UIElement element)
        {
            return TransformUtil.getCompositeTransform(element).TranslateX;
        }

        public static double getTranslateY(UIElement element)
        {
            return TransformUtil.getCompositeTransform(element).TranslateY;
        }

        public static double getScaleY(UIElement element)
        {
            return TransformUtil.getCompositeTransform(element).ScaleY;
        }

        /// <summary>
        /// The rotation in the element's plane, in degrees.
        /// </summary>
        public static double getRotateZ(UIElement element)
        {
            return TransformUtil.getCompositeTransform(element).Rotation;
        }

        // ------ Setters ------
        public static void setTranslateX(UIElement element, double value)
        {
            TransformUtil.getCompositeTransform(element).TranslateX = value;
        }

        public static void setTranslateY(UIElement element, double value)
        {
            TransformUtil.getCompositeTransform(element).TranslateY = value;
        }

        public static void setScaleX(UIElement element, double value)
        {
            TransformUtil.getCompositeTransform(element).ScaleX = value;
        }

        public static void setScaleY(UIElement element, double value)
        {
            TransformUtil.getCompositeTransform(element).ScaleY = value;
        }

        public static void setRotateZ(UIElement element, double value)
        {
            TransformUtil.getCompositeTransform(element).Rotation = value;
        }

        /// <summary>
        /// Tilts the element about its horizontal axis, in degrees.
        /// </summary>
        public static void setRotateX(UIElement element, double value)
        {
            TransformUtil.getPlaneProjection(element).RotationX = value;
        }

        public static void setGlobalOffsetZ(UIElement element, double value)
        {
            TransformUtil.getPlaneProjection(element).GlobalOffsetZ = value;
        }

        public static void addTranslateDelta(UIElement element, double deltaX, double deltaY)
        {
            CompositeTransform transform = TransformUtil.getCompositeTransform(element);
            transform.TranslateX += deltaX;
            transform.TranslateY += deltaY;
        }
    }
}
