/*
 * Describes a hollow circle. GetPoints fills two 24-point rings, the outer one of diameter D and
 * the inner one of diameter D2, while Size comes from D alone. ToString adds D2 after the D
 * printed by OSection.
 */
using System;
using System.Text;

namespace BELDABEX.Models;

public sealed record PSection : OSection
{
    public PSection(double d, double d2) : base(d)
    {
        this.D = d;
        this.D2 = d2;
    }

    public double D2 { get; set; }

    public override void GetPoints()
    {
        var d = D / 2.0;
        var d2 = D2 / 2.0;
        Size = new Node2D(d, d);

        var step = (Math.PI * 2.0) / 24.0;

        var angle = 0.0;

        this.Points = new Node2D[48];
        for (var i = 0; i < 24; i++)
        {
            var (sin, cos) = Math.SinCos(angle);

            Points[i] = new Node2D(d * cos, d * sin);
            // Both rings use the same angle, so Points[i] and Points[i + 24] lie on the same ray
            // from the origin.
            Points[i + 24] = new Node2D(d2 * cos, d2 * sin);

            angle += step;
        }
    }

    /// <summary>
    /// Both diameters scale and keep their ratio, so D=100 and D2=80 with factor 0.5 give 50 and
    /// 40.
    /// </summary>
    public override Section Taper(double factor) => new PSection(D * factor, D2 * factor).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("PSection");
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
        builder.Append("D2 = ");
        builder.Append(this.D2.ToString());
        return true;
    }
}
