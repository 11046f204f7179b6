/*
 * Builds an L-shaped outline of six corners inside a B by H box centred on the origin. A bottom
 * leg of full width B and thickness T meets a vertical leg of width Tw that rises along the left
 * side to the top.
 */
using System.Text;

namespace BELDABEX.Models;

public sealed record LSection : BLCTSection
{
    public LSection(double h, double tw, double b, double t) : base(h, tw, b, t) { }

    public override void GetPoints()
    {
        Size = new Node2D(B / 2, H / 2);

        Points = new Node2D[6];
        Points[0] = new Node2D(-Size.X, -Size.Y);
        Points[1] = new Node2D(-Size.X + B, -Size.Y);
        Points[2] = new Node2D(Points[1].X, Points[1].Y + T);
        // With B=100, H=150, Tw=10 and T=8 this inner corner is (-40, -67).
        Points[3] = new Node2D(Points[0].X + Tw, Points[2].Y);
        Points[4] = new Node2D(Points[3].X, Size.Y);
        Points[5] = new Node2D(Points[0].X, Size.Y);
    }

    public override Section Taper(double factor) => new LSection(this.H * factor, this.Tw, this.B, this.T).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("LSection");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
