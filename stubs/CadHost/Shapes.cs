// Stands in for the CAD host program's API: the kinds of shape that a drawing holds.
using System;

namespace RootPro.RootProCAD
{
    /// <summary>
    /// A shape of a drawing.
    /// </summary>
    public abstract class Shape
    {
    }

    /// <summary>
    /// A line between two end points.
    /// </summary>
    public sealed class LineShape : Shape
    {
        public LineShape(double x1, double y1, double x2, double y2)
        {
            Length = PolylineShape.Measure(new double[] { x1, y1, x2, y2 });
        }

        public double Length { get; private set; }
    }

    /// <summary>
    /// A polyline through its vertices, given as x, y pairs.
    /// </summary>
    public sealed class PolylineShape : Shape
    {
        public PolylineShape(params double[] vertices)
        {
            Length = Measure(vertices);
        }

        public double Length { get; private set; }

        internal static double Measure(double[] vertices)
        {
            double length = 0;
            for (int index = 2; index + 1 < vertices.Length; index += 2)
            {
                double dx = vertices[index] - vertices[index - 2];
                double dy = vertices[index + 1] - vertices[index - 1];
                length += Math.Sqrt(dx * dx + dy * dy);
            }
            return length;
        }
    }

    /// <summary>
    /// A circle.
    /// </summary>
    public sealed class CircleShape : Shape
    {
        public CircleShape(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; private set; }
    }

    /// <summary>
    /// An arc of a circle.
    /// </summary>
    public sealed class ArcShape : Shape
    {
        public ArcShape(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; private set; }
    }

    /// <summary>
    /// An ellipse.
    /// </summary>
    public sealed class EllipseShape : Shape
    {
        public EllipseShape(double majorRadius)
        {
            MajorRadius = majorRadius;
        }

        public double MajorRadius { get; private set; }
    }

    /// <summary>
    /// An arc of an ellipse.
    /// </summary>
    public sealed class EllipseArcShape : Shape
    {
        public EllipseArcShape(double majorRadius)
        {
            MajorRadius = majorRadius;
        }

        public double MajorRadius { get; private set; }
    }

    /// <summary>
    /// A point.
    /// </summary>
    public sealed class PointShape : Shape
    {
    }
}
