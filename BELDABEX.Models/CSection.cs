using System.Text;

namespace BELDABEX.Models;

public sealed record CSection : BLCTSection
{
    public CSection(double h, double tw, double b, double t) : base(h, tw, b, t) { }

    /// <summary>
    /// Eight corners from bottom-left. The bottom and top flanges span the full width B with
    /// thickness T. The left web of thickness Tw joins them.
    /// </summary>
    public override void GetPoints()
    {
        Size = new Node2D(B / 2, H / 2);

        Points = new Node2D[8];
        Points[0] = new Node2D(-Size.X, -Size.Y);
        // -Size.X + B equals Size.X, so B = 100 places this at +50.
        Points[1] = new Node2D(-Size.X + B, -Size.Y);
        Points[2] = new Node2D(Points[1].X, Points[1].Y + T);
        Points[3] = new Node2D(Points[0].X + Tw, Points[2].Y);
        Points[4] = new Node2D(Points[3].X, Size.Y - T);
        Points[5] = new Node2D(Points[1].X, Points[4].Y);
        Points[6] = new Node2D(Points[1].X, Size.Y);
        Points[7] = new Node2D(Points[0].X, Size.Y);
    }

    public override Section Taper(double factor) => new CSection(this.H * factor, this.Tw, this.B, this.T).Copy(this);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("CSection");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
