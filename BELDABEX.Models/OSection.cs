/*
 * Approximates a solid circle of diameter D with a 24-sided polygon centred on the origin, and
 * sets Size to D/2 in both directions. Taper scales D. The record is not sealed, and PSection
 * derives from it.
 */
using System;
using System.Text;

namespace BELDABEX.Models;

public record OSection : Section
{
    public OSection(double d)
    {
        D = d;
    }

    public double D { get; set; }

    public override void GetPoints()
    {
        var d = this.D / 2.0;
        this.Size = new Node2D(d, d);

        // Each step is 15 degrees, and the loop starts at (D/2, 0) and runs counterclockwise, so
        // with D=100 Points[6] is about (0, 50).
        var step = (Math.PI * 2.0) / 24.0;

        var angle = 0.0;

        this.Points = new Node2D[24];
        for (var i = 0; i < this.Points.Length; i++)
        {
            var (sin, cos) = Math.SinCos(angle);
            this.Points[i] = new Node2D(d * cos, d * sin);
            angle += step;
        }
    }

    public override Section Taper(double factor) => new OSection(this.D * factor).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("OSection");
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
        builder.Append("D = ");
        builder.Append(this.D.ToString());
        return true;
    }
}
