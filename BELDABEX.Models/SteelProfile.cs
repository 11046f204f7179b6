/*
 * Holds five plain values, Ri, Ro, A1, Slope and ColdFormed, with no geometry of its own, and does
 * not derive from Section. ToString writes them in that order inside braces after the type name.
 */
using System.Text;

namespace BELDABEX.Models;

public record SteelProfile
{
    public double Ri { get; set; }

    public double Ro { get; set; }

    public double A1 { get; set; }

    public double Slope { get; set; }

    public bool ColdFormed { get; set; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("SteelProfile");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Writes no base members and always returns true, so ToString always adds a space before the
    /// closing brace.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Ri = ");
        builder.Append(this.Ri.ToString());
        builder.Append(", Ro = ");
        builder.Append(this.Ro.ToString());
        builder.Append(", A1 = ");
        builder.Append(this.A1.ToString());
        builder.Append(", Slope = ");
        builder.Append(this.Slope.ToString());
        builder.Append(", ColdFormed = ");
        builder.Append(this.ColdFormed.ToString());
        return true;
    }
}
