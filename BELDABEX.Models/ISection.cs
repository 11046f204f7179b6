/*
 * Describes an I-shaped section of height H centred on the origin, with a web Tw thick, a bottom
 * flange B1 wide and T1 thick, and a top flange B2 wide and T2 thick. GetPoints traces the twelve
 * outline corners. Taper returns a copy with only the height scaled, and ToString prints all six
 * dimensions.
 */
using System;
using System.Text;

namespace BELDABEX.Models;

public sealed record ISection : Section
{
    public ISection(double h, double tw, double b1, double t1, double b2, double t2)
    {
        this.H = h;
        this.Tw = tw;
        this.B1 = b1;
        this.T1 = t1;
        this.B2 = b2;
        this.T2 = t2;
    }

    public double H { get; set; }
    public double Tw { get; set; }
    public double B1 { get; set; }
    public double B2 { get; set; }
    public double T1 { get; set; }
    public double T2 { get; set; }

    public override void GetPoints()
    {
        // Size.X takes the wider flange, so the half-extent covers both flanges when B1 and B2
        // differ.
        Size = new Node2D(Math.Max(B1, B2) / 2, H / 2);

        Points = new Node2D[12];
        // Tracing starts where the web's right edge meets the underside of the top flange. It goes
        // round the top flange, down the web's left edge, round the bottom flange and back up, and
        // Points[11] lies directly below Points[0].
        Points[0] = new Node2D(Tw / 2, Size.Y - T2);
        Points[1] = new Node2D(B2 / 2, Points[0].Y);
        Points[2] = new Node2D(Points[1].X, Size.Y);
        Points[3] = new Node2D(-Points[1].X, Points[2].Y);
        Points[4] = new Node2D(Points[3].X, Points[0].Y);
        Points[5] = new Node2D(-Points[0].X, Points[0].Y);
        Points[6] = new Node2D(Points[5].X, -Size.Y + T1);
        // With H=300, Tw=10, B1=200, T1=15, B2=150 and T2=12 this is (-100, -135), while Points[0]
        // is (5, 138).
        Points[7] = new Node2D(-B1 / 2, Points[6].Y);
        Points[8] = new Node2D(Points[7].X, -Size.Y);
        Points[9] = new Node2D(-Points[7].X, -Size.Y);
        Points[10] = new Node2D(Points[9].X, Points[6].Y);
        Points[11] = new Node2D(Points[0].X, Points[6].Y);
    }

    public override Section Taper(double factor) => new ISection(H * factor, Tw, B1, T1, B2, T2).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ISection");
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
        builder.Append("H = ");
        builder.Append(this.H.ToString());
        builder.Append(", Tw = ");
        builder.Append(this.Tw.ToString());
        builder.Append(", B1 = ");
        builder.Append(this.B1.ToString());
        builder.Append(", B2 = ");
        builder.Append(this.B2.ToString());
        builder.Append(", T1 = ");
        builder.Append(this.T1.ToString());
        builder.Append(", T2 = ");
        builder.Append(this.T2.ToString());
        return true;
    }
}
