/*
 * Builds a PathGeometry for a circular progress arc from three multi-binding values: the current
 * value, the maximum and the width of the drawing area. The fraction current/max becomes an angle
 * swept clockwise from the top centre of a circle whose radius is half the width. Fewer than three
 * doubles yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace EvsaNia.Converters
{
    /// <summary>
    /// Track Arc Converter class definition.
    /// </summary>
    public class ProgressArcConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 3 && values[0] is double currentFlashVal &&
                values[1] is double maxFlashVal && values[2] is double width)
            {
                double angle = 360.0 * (currentFlashVal / maxFlashVal);
                double outerRadius = width / 2.0;
                double angleInRad = angle * (Math.PI / 180);

                // Subtracting π/2 moves zero degrees to the top. With width 200 and a value of 25
                // out of 100, the angle is 90 and the radius 100, so the end point is (200, 100),
                // the right edge.
                double x = outerRadius + outerRadius * Math.Cos(angleInRad - Math.PI / 2);
                double y = outerRadius + outerRadius * Math.Sin(angleInRad - Math.PI / 2);

                // ArcSegment needs this flag to draw the longer of the two possible arcs once
                // progress passes half the circle.
                bool isLargeArc = angle > 180;

                Point start = new Point(outerRadius, 0);
                Point end = new Point(x, y);

                PathFigure pathFigure = new PathFigure
                {
                    StartPoint = start,
                    IsClosed = false,
                    Segments = new PathSegmentCollection
                    {
                        new ArcSegment
                        {
                            Point = end,
                            Size = new Size(outerRadius, outerRadius),
                            IsLargeArc = isLargeArc,
                            SweepDirection = SweepDirection.Clockwise
                        }
                    }
                };

                PathGeometry pathGeometry = new PathGeometry
                {
                    Figures = new PathFigureCollection { pathFigure }
                };

                return pathGeometry;
            }

            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
