/*
 * Defines a record hierarchy of structural elements. Frame adds section data to Element, Shell
 * adds thickness and material, and six sealed kinds add their own members. CreateFromType builds
 * an empty instance from an ElementType. Each kind builds its own LabelString from a prefix plus
 * Label. Protected copy constructors on Frame and Shell carry their members into record copies.
 */
namespace BELDABEX.Models
{
    public enum ElementType
    {
        Plate,
        Hole,
        Beam,
        Bracing,
        Wall,
        Column
    }

    /// <summary>
    /// Points is an array, so record equality compares it by reference, not by content.
    /// </summary>
    public abstract record Element
    {
        public abstract string LabelString { get; }

        /// <summary>
        /// Returns a new default instance for each enum member. A value outside the enum, such as
        /// (ElementType)99, yields null.
        /// </summary>
        public static Element? CreateFromType(ElementType type) => type switch
        {
            ElementType.Plate => new Plate(),
            ElementType.Hole => new Hole(),
            ElementType.Beam => new Beam(),
            ElementType.Bracing => new Bracing(),
            ElementType.Wall => new Wall(),
            ElementType.Column => new Column(),
            _ => null
        };

        public int Id { get; set; }
        public int Label { get; set; }
        public int Floor { get; set; }
        public double Angle { get; set; }
        public Node2D Offset { get; set; }
        public int[] Points { get; set; }
    }

    public abstract record Frame : Element
    {
        public int Section { get; set; }
        public double SectionAngle { get; set; }
        public bool MirrorX { get; set; }
        public bool MirrorY { get; set; }
        /// <summary>
        /// This is a field rather than a property, so both constructors list it explicitly.
        /// </summary>
        public double TaperFactor;

        /// <summary>
        /// A hand-written copy constructor replaces the synthesized one. Every Frame member,
        /// TaperFactor included, must be assigned here, or record copies would lose it.
        /// </summary>
        protected Frame(Frame original) : base(original)
        {
            Section = original.Section;
            SectionAngle = original.SectionAngle;
            MirrorX = original.MirrorX;
            MirrorY = original.MirrorY;
            TaperFactor = original.TaperFactor;
        }
        /// <summary>
        /// Column, Beam and Bracing instances all start with TaperFactor set to 1.
        /// </summary>
        protected Frame()
        {
            TaperFactor = 1;
        }
    }

    public abstract record Shell : Element
    {
        public double Thickness { get; set; }
        public int Material { get; set; }

        /// <summary>
        /// Copies Thickness and Material for Plate and Wall copies. The base call copies the
        /// Element members.
        /// </summary>
        protected Shell(Shell original) : base(original)
        {
            Thickness = original.Thickness;
            Material = original.Material;
        }
        protected Shell() { }
    }

    public sealed record Plate : Shell
    {
        public Node3D Normal { get; set; }
        public override string LabelString => "П." + Label.ToString();

        /// <summary>
        /// Copies Normal after the base call has copied the Shell and Element members.
        /// </summary>
        private Plate(Plate original) : base(original) => Normal = original.Normal;
        public Plate() { }
    }

    public sealed record Hole : Element
    {
        public override string LabelString => "O." + Label.ToString();
        private Hole(Hole original) : base(original) { }
        public Hole() { }
    }

    public sealed record Wall : Shell, IVerticalElement
    {
        private int _bottomFloor;

        /// <summary>
        /// BottomFloor is reachable only through an IVerticalElement reference. The private field
        /// still takes part in record copying and equality.
        /// </summary>
        int IVerticalElement.BottomFloor { get => _bottomFloor; set => _bottomFloor = value; }
        public override string LabelString => "Ш." + Label.ToString();
    }

    public sealed record Column : Frame, IVerticalElement
    {
        private int _bottomFloor;
        private double _pileLength;

        int IVerticalElement.BottomFloor { get => _bottomFloor; set => _bottomFloor = value; }

        public double PileLength { get => _pileLength; set => _pileLength = value; }
        /// <summary>
        /// A positive PileLength selects the P. prefix, otherwise K. For example, PileLength 0 with
        /// Label 5 gives K.5, and PileLength 12 gives P.5.
        /// </summary>
        public override string LabelString => (PileLength > 0 ? "P." : "K.") + Label.ToString();
    }

    public sealed record Beam : Frame
    {
        public bool Inverted { get; set; }
        public override string LabelString => "Гp." + Label.ToString();
    }

    public enum BracingType
    {
        Left,
        Right,
        Y,
        K,
        X,
        Z,
        V
    }

    public sealed record Bracing : Frame, IVerticalElement
    {
        public BracingType Type { get; set; }

        private int _bottomFloor;

        int IVerticalElement.BottomFloor { get => _bottomFloor; set => _bottomFloor = value; }

        /// <summary>
        /// Prefixes the enum name, so Type X with Label 3 renders as XB.3.
        /// </summary>
        public override string LabelString => Type.ToString() + "B." + Label.ToString();
    }
}
