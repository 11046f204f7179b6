/*
 * Describes a solid rectangle of width B and height H centred on the origin. GetPoints lists its
 * four corners counterclockwise from bottom-left, and ToString prints B then H after any base
 * members. The record is not sealed, and BLCTSection builds on it.
 */
using System.Text;

namespace BELDABEX.Models;

public record RSection : Section
{
    public RSection(double h, double b)
    {
        this.H = h;
        this.B = b;
    }

    public double B { get; set; }

    public double H { get; set; }

    public override void GetPoints()
    {
        Size = new Node2D(B / 2, H / 2);

        Points = new Node2D[4];
        Points[0] = new Node2D(-Size.X, -Size.Y);
        Points[1] = new Node2D(Size.X, -Size.Y);
        Points[2] = new Node2D(Size.X, Size.Y);
        Points[3] = new Node2D(-Size.X, Size.Y);
    }

    /// <summary>
    /// Only the height scales and B stays, so H=200 and B=100 with factor 0.5 give a 100 by 100
    /// section.
    /// </summary>
    public override Section Taper(double factor) => new RSection(this.H * factor, this.B).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("RSection");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("B = ");
        builder.Append(this.B.ToString());
        builder.Append(", H = ");
        builder.Append(this.H.ToString());
        return true;
    }
}
