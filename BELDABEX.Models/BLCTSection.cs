/*
 * Extends the rectangular section with a web thickness Tw and a flange thickness T, while H and B
 * still go to the RSection constructor. The B, C, L and T section records derive from it and build
 * their outlines from these four values.
 */
using System.Text;

namespace BELDABEX.Models;

public record BLCTSection : RSection
{
    public BLCTSection(double h, double tw, double b, double t) : base(h, b)
    {
        this.Tw = tw;
        this.T = t;
    }

    public double T { get; set; }

    public double Tw { get; set; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("BLCTSection");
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
        // Appends T and Tw after what RSection prints (B, then H), separated by a comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("T = ");
        builder.Append(this.T.ToString());
        builder.Append(", Tw = ");
        builder.Append(this.Tw.ToString());
        return true;
    }
}
