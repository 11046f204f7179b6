/*
 * Builds a T-shaped outline of eight corners centred on the origin. A top flange B wide and T
 * thick sits on a web Tw wide that runs down to the bottom edge, and Taper scales only H.
 */
using System;
using System.Text;

namespace BELDABEX.Models;

public sealed record TSection : BLCTSection
{
    public TSection(double h, double tw, double b, double t) : base(h, tw, b, t) { }

    public override void GetPoints()
    {
        // X is half the larger of B and Tw. Y is half of H.
        Size = new Node2D(Math.Max(B, Tw) / 2, H / 2);

        Points = new Node2D[8];
        // Tracing starts at the web's right edge under the flange, runs round the flange and then
        // down the web. With H=200, B=120, Tw=10 and T=15 this point is (5, 85) and Points[6] is
        // (-5, -100).
        Points[0] = new Node2D(Tw / 2, Size.Y - T);
        Points[1] = new Node2D(B / 2, Points[0].Y);
        Points[2] = new Node2D(Points[1].X, Size.Y);
        Points[3] = new Node2D(-Points[1].X, Points[2].Y);
        Points[4] = new Node2D(Points[3].X, Points[0].Y);
        Points[5] = new Node2D(-Points[0].X, Points[0].Y);
        Points[6] = new Node2D(Points[5].X, -Size.Y);
        Points[7] = new Node2D(Points[0].X, Points[6].Y);
    }

    public override Section Taper(double factor) => new TSection(this.H * factor, this.Tw, this.B, this.T).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("TSection");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
