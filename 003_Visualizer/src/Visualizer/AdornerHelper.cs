/*
 * Static helpers for adorners: scaling a transform to follow a resized element, rotating a drag
 * delta by an angle, removing adorners of one exact type, and adding an adorner to a layer at a
 * chosen z-order. The methods share no state, and each works only on the arguments it is given.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Visualizer
{
    /// <summary>
    /// Helper methods
    /// </summary>
    internal static class AdornerHelper
    {
        /// <summary>
        /// Each axis is updated only if it changed, so the other scale is kept; for example, a new
        /// width of 200 over an adorned width of 100 sets ScaleX to 2.
        /// </summary>
        internal static void UpdateScaleTransform(SizeChangedEventArgs e, Size adornedElementSize, ScaleTransform transform)
        {
            if (e.WidthChanged)
            {
                transform.ScaleX = e.NewSize.Width / adornedElementSize.Width;
            }

            if (e.HeightChanged)
            {
                transform.ScaleY = e.NewSize.Height / adornedElementSize.Height;
            }
        }

        /// <summary>
        /// Rotates the drag delta by the angle; with an angle of π/2 and a change of (10, 0), the
        /// result is (10·0 − 0, 0 + 10·1) = (0, 10).
        /// </summary>
        internal static Vector GetOffset(DragDeltaEventArgs e, double angleRadians)
        {
            double horizontalOffset = e.HorizontalChange * Math.Cos(angleRadians) - e.VerticalChange * Math.Sin(angleRadians);
            double verticalOffset = e.VerticalChange * Math.Cos(angleRadians) + e.HorizontalChange * Math.Sin(angleRadians);

            return new Vector(horizontalOffset, verticalOffset);
        }

        internal static void RemoveAdornersFromLayer(AdornerLayer adornerLayer, UIElement adornedElement, Type adornerType)
        {
            if (adornerLayer == null)
            {
                return;
            }

            Adorner[] adorners = adornerLayer.GetAdorners(adornedElement);
            if (adorners == null)
            {
                return;
            }

            // The match is on the exact runtime type, so adorners of derived types are left in the
            // layer.
            foreach (Adorner adorner in adorners.Where(adorner => adorner.GetType() == adornerType))
            {
                adornerLayer.Remove(adorner);
            }
        }

        /// <summary>
        /// Lets the caller give a z-order, which the public AdornerLayer.Add(Adorner) has no
        /// parameter for.
        /// </summary>
        internal static void AddAdornerToLayer(AdornerLayer adornerLayer, Adorner adorner, int zOrder)
        {
            // Get a MethodInfo object for the AdornerLayer.Add method, a non public 
            // method, so need to specify that.
            MethodInfo adornerLayerAddMethod = adornerLayer.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic);

            // Invoke the method on the AdornerLayer adornerLayer, passing in the adorner 
            // and the zOrder as parameters.
            adornerLayerAddMethod.Invoke(adornerLayer, new object[] { adorner, zOrder });
        }
    }
}
