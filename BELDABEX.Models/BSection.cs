/*
 * Builds a hollow rectangular outline. The outer rectangle is B by H and centred on the origin,
 * and the inner one is inset by Tw at the sides and by T at top and bottom. Each loop is closed by
 * repeating its first point.
 */
using System.Text;

namespace BELDABEX.Models;

public sealed record BSection : BLCTSection
{
    public BSection(double h, double tw, double b, double t) : base(h, tw, b, t) { }

    public override void GetPoints()
    {
        Size = new Node2D(B / 2, H / 2);

        Points = new Node2D[10];
        Points[0] = new Node2D(-Size.X, -Size.Y);
        Points[1] = new Node2D(Size.X, -Size.Y);
        Points[2] = new Node2D(Size.X, Size.Y);
        Points[3] = new Node2D(-Size.X, Size.Y);
        Points[4] = Points[0];
        // The inner loop runs bottom-left, top-left, top-right, bottom-right, which is the
        // opposite direction to the outer loop. With B=100, H=200, Tw=10 and T=5 it starts at
        // (-40, -95).
        Points[5] = new Node2D(Points[0].X + Tw, Points[0].Y + T);
        Points[6] = new Node2D(Points[3].X + Tw, Points[3].Y - T);
        Points[7] = new Node2D(Points[2].X - Tw, Points[2].Y - T);
        Points[8] = new Node2D(Points[1].X - Tw, Points[1].Y + T);
        Points[9] = Points[5];
    }

    public override Section Taper(double factor) => new BSection(this.H * factor, this.Tw, this.B, this.T).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("BSection");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
