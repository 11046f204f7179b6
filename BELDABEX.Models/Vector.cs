/*
 * Plain vector arithmetic on Node3D and Node2D values: each method builds a new value from its
 * arguments' components, Length and Distance rest on DotProduct and Subtract, and the 3D Normalize
 * divides by Length.
 */
using System;
using System.Linq;

namespace BELDABEX.Models;

/// <summary>
/// Vector arithmetic on Node3D and Node2D values.
/// </summary>
public static class Vector
{
    public static Node3D Add(Node3D a, Node3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    public static Node3D Subtract(Node3D a, Node3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static Node3D Multiply(Node3D a, double factor) => new(a.X * factor, a.Y * factor, a.Z * factor);

    public static Node3D Divide(Node3D a, double divisor) => new(a.X / divisor, a.Y / divisor, a.Z / divisor);

    public static double DotProduct(Node3D a, Node3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    /// <summary>
    /// (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1); swapping the arguments flips the sign.
    /// </summary>
    public static Node3D CrossProduct(Node3D a, Node3D b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    public static Node3D Sum(Node3D[] points) => points.Aggregate(default(Node3D), Add);

    public static double Length(Node3D a) => Math.Sqrt(DotProduct(a, a));

    public static double Distance(Node3D a, Node3D b) => Length(Subtract(a, b));

    /// <summary>
    /// The distance in plan, from X and Y only; ends at (0, 0, 0) and (300, 400, 50) give 500.
    /// </summary>
    public static double PlaneDistance(Node3D a, Node3D b) => double.Hypot(a.X - b.X, a.Y - b.Y);

    /// <summary>
    /// A zero vector has length 0, so each component comes out as 0 divided by 0, which is NaN.
    /// </summary>
    public static Node3D Normalize(Node3D a) => Divide(a, Length(a));

    public static Node2D Normalize(Node2D a)
    {
        var length = double.Hypot(a.X, a.Y);
        return new Node2D(a.X / length, a.Y / length);
    }
}
