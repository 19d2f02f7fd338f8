/*
 * Builds a 20-pixel dashed circle and spins it through a RotateTransform animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace DalveDex.Ui
{
    /// <summary>
    /// A dashed ring that turns without end, shown beside the apply button while a sync runs.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            // Kept in a local so the animation below drives the same instance the ellipse uses as
            // its RenderTransform.
            var rotation = new RotateTransform();
            Content = new Ellipse
            {
                Width = 20,
                Height = 20,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection {2, 1},
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation
            };
            // Runs from 0 to 360 degrees each second and repeats. The origin (0.5, 0.5) set above
            // makes it turn around its centre, not its corner.
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) {RepeatBehavior = RepeatBehavior.Forever});
        }
    }
}
