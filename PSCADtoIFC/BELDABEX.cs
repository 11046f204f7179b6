/*
 * Parses a tab-separated text model, organised in header-named blocks, into arrays of floors,
 * points, gridlines, sections, materials and elements. It then derives plate normals and reports
 * which materials the elements use. Read scans the file line by line and hands the shared reader
 * to a block parser whenever a line matches a header name. Each parser consumes its own lines, so
 * the stream position passes from one parser to the next. Element point numbers and frame section
 * numbers are later used directly as indexes into Points and Sections.
 */
using BELDABEX.Models;

using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace PSCADtoIFC
{
    public class BELDABEX
    {
        public int Version { get; private set; }
        public Floor[] Floors { get; private set; }
        public Element[] Elements { get; private set; }
        public Section[] Sections { get; private set; }
        public Material[] Materials { get; private set; }
        public Point[] Points { get; private set; }
        public Gridline[] Gridlines { get; set; }

        /// <summary>
        /// Read from the file
        /// </summary>
        /// <param name="fileName">the BELDABEX file path</param>
        /// <returns>True if successful</returns>
        public bool Read(string fileName)
        {
            try
            {
                // Code page 1251 is not available on .NET Core unless this provider is registered.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // The final true lets a byte order mark override code page 1251 when the file has
                // one.
                using (var reader = new StreamReader(fileName, Encoding.GetEncoding(1251), true))
                    while (!reader.EndOfStream)
                        switch (reader.ReadLine())
                        {
                            case "VERSION":     Version = ReadVersion(reader); break;
                            case "FLOORS":      Floors = ReadFloors(reader); break;
                            case "POINTS":      Points = ReadPoints(reader); break;
                            case "GRIDLINES":   Gridlines = ReadGridlines(reader); break;
                            case "SECTIONS":    Sections = ReadSections(reader); break;
                            case "MATERIALS":   Materials = ReadMaterials(reader); break;
                            // Version stays 0 unless a VERSION block comes before ELEMENTS, and
                            // ReadElements treats anything below 2 as an old-format file.
                            case "ELEMENTS":    Elements = ReadElements(reader, Version); break;
                            // Lines that match no header are skipped, including data lines that a
                            // parser leaves unread.
                            default: continue;
                        }

                // When the input has no MATERIALS block, the table is read from Materials.txt in
                // the current working directory, in the same layout.
                if (Materials is null)
                    using (var reader = new StreamReader(@"./Materials.txt", true)) Materials = ReadMaterials(reader);
                // This runs after all blocks are read because normals need both Elements and
                // Points. A file missing either block throws here, and Read returns false.
                GetPlateNormals();
                return true;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                Console.ReadKey();
                return false;
            }
        }

        private void GetPlateNormals()
        {
            // Only Plate elements get a normal. Null slots left by skipped element types fail the
            // pattern match and are passed over.
            for (int i = 0, l = Elements.Length; i < l; i++)
                if (Elements[i] is Plate p)
                    p.Normal = GetNormal(p.Points);
        }

        /// <summary>
        /// For each consecutive pair of vertices, one product of coordinate differences and sums is
        /// added per axis, and the total is then normalised. For example, the square
        /// (0,0,0),(1,0,0),(1,1,0),(0,1,0) sums to (0,0,2), which gives (0,0,1). Listing the same
        /// points in reverse order gives (0,0,-1).
        /// </summary>
        private Node3D GetNormal(int[] points)
        {
            Node3D normal = default, pt = Points[points[0]].Node;
            for (int i = 1, l = points.Length; i < l; i++)
            {
                Node3D p = pt;
                pt = Points[points[i]].Node;
                normal.X += (p.Y - pt.Y) * (p.Z + pt.Z);
                normal.Y += (p.Z - pt.Z) * (p.X + pt.X);
                normal.Z += (p.X - pt.X) * (p.Y + pt.Y);
            }

            return Vector.Normalize(normal);
        }

        /// <summary>
        /// Reads the Version class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Version class</returns>
        private static int ReadVersion(StreamReader reader) => int.Parse(reader.ReadLine());

        /// <summary>
        /// Reads the Floors class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Floors class</returns>
        private static Floor[] ReadFloors(StreamReader reader)
        {
            // The first tab-separated field of the header line is the floor count. The array gets
            // one slot more than that and is filled from index 0 in file order.
            var line = reader.ReadLine().AsSpan();
            SplitEnumerator split = line.EnumerateSplits('\t');
            int index = int.Parse(split.ReadNext());
            var floors = new Floor[index + 1];
            index = 0;

            double previousLevel = 0, level;
            while (!reader.EndOfStream)
            {
                line = reader.ReadLine().AsSpan();
                // Each floor is a marker line of exactly two spaces followed by FLOOR, then a line
                // holding the name and the level. All other lines are ignored.
                if (line.Equals("  FLOOR", StringComparison.Ordinal))
                {
                    line = reader.ReadLine().AsSpan();
                    split = line.EnumerateSplits('\t');
                    var name = split.ReadNext().ToString();
                    level = AsDouble(split.ReadNext());
                    // Height is the level step from the previous floor, and the first floor gets
                    // 0. For example, levels 0, 3.5 and 7 give heights 0, 3.5 and 3.5.
                    var height = index == 0 ? 0 : level - previousLevel;
                    floors[index] = new Floor(index, name, level, height);
                    previousLevel = level;
                    index++;
                }
                else if (line.Equals("FRAME", StringComparison.Ordinal)) break;
            }
            return floors;
        }

        /// <summary>
        /// Reads the Points class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Points class</returns>
        private static Point[] ReadPoints(StreamReader reader)
        {
            // Slot 0 stays null and points are stored at 1 to count, so an array position equals
            // the sequence number that GetNormal uses as an index. For example, a header of 3
            // gives an array of 4 with points at 1, 2 and 3.
            var count = int.Parse(reader.ReadLine().AsSpan(), NumberStyles.Integer) + 1;
            var points = new Point[count];
            for (var i = 1; i < count; i++)
            {
                SplitEnumerator spl = reader.ReadLine().AsSpan().EnumerateSplits('\t');
                var id = int.Parse(spl.ReadNext(), NumberStyles.Integer);
                double x = AsDouble(spl.ReadNext()), y = AsDouble(spl.ReadNext()), z = AsDouble(spl.ReadNext());

                points[i] = new Point(i, id, new Node3D(x, y, z));
            }
            return points;
        }

        /// <summary>
        /// Reads the Gridlines class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Gridlines class</returns>
        private static Gridline[] ReadGridlines(StreamReader reader)
        {
            // Only the text before the first tab is the count, so the header line must contain a
            // tab.
            var line = reader.ReadLine().AsSpan();
            var tab = line.IndexOf('\t');
            int count = int.Parse(line.Slice(0, tab), NumberStyles.Integer);
            var grids = new Gridline[count];
            for (var j = 0; j < count; j++)
            {
                SplitEnumerator split = reader.ReadLine().AsSpan().EnumerateSplits('\t');
                var name = split.ReadNext().ToString().Trim();
                var p1 = int.Parse(split.ReadNext(), NumberStyles.Integer);
                var p2 = int.Parse(split.ReadNext(), NumberStyles.Integer);
                grids[j] = new Gridline(j + 1, name, p1, p2);

            }
            return grids;
        }

        /// <summary>
        /// Reads the Frame Section class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Section class</returns>
        private static Section[] ReadSections(StreamReader reader)
        {
            // Read the number of sections
            var count = int.Parse(reader.ReadLine().AsSpan(), NumberStyles.Integer) + 1;
            // Unlike points, count plus one rows are read into indexes 0 to count. The header
            // value is therefore one less than the number of section lines.
            var secs = new Section[count];
            // One builder is reused for every row. Each row sets every property before Create, so
            // no value carries over from the previous section.
            var builder = new SectionBuilder();
            for (int n = 0; n < count; n++)
            {
                SplitEnumerator spl = reader.ReadLine().AsSpan().EnumerateSplits('\t');
                
                builder.Id = n;
                builder.Name = spl.ReadNext().ToString().Trim();
                // The shape is the first character of the field, and an empty field throws.
                builder.Shape = spl.ReadNext()[0];
                builder.Type = int.Parse(spl.ReadNext(), NumberStyles.Integer);
                builder.H = AsDouble(spl.ReadNext());
                builder.Tw = AsDouble(spl.ReadNext());
                builder.B1 = AsDouble(spl.ReadNext());
                builder.T1 = AsDouble(spl.ReadNext());
                builder.B2 = AsDouble(spl.ReadNext());
                builder.T2 = AsDouble(spl.ReadNext());
                builder.Ri = AsDouble(spl.ReadNext());
                builder.Ro = AsDouble(spl.ReadNext());
                builder.A1 = AsDouble(spl.ReadNext());
                builder.Slope = AsDouble(spl.ReadNext());
                // bool.Parse accepts only True or False, in any letter case. Any other value makes
                // Read fail.
                builder.ColdFormed = bool.Parse(spl.ReadNext());
                builder.Material = int.Parse(spl.ReadNext(), NumberStyles.Integer);

                secs[n] = builder.Create();
            }
            return secs;

        }
        
        /// <summary>
        /// Reads the Material class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <returns>the Material class</returns>
        private static Material[] ReadMaterials(StreamReader reader)
        {
            // As with sections, the header is one less than the number of rows, which fill indexes
            // 0 to count.
            var count = int.Parse(reader.ReadLine().AsSpan(), NumberStyles.Integer) + 1;
            var mats = new Material[count];
            for (var n = 0; n < count; n++)
            {
                SplitEnumerator split = reader.ReadLine().AsSpan().EnumerateSplits('\t');
                var name = split.ReadNext().ToString().Trim();
                var rho = AsDouble(split.ReadNext());
                var fy = AsDouble(split.ReadNext());
                var fu = AsDouble(split.ReadNext());
                var e = AsDouble(split.ReadNext());
                var v = AsDouble(split.ReadNext());
                var other = AsDouble(split.ReadNext());
                // The type column is matched case-sensitively against the enum member names, or
                // parsed as a number.
                var type = (MaterialType)Enum.Parse(typeof(MaterialType), split.ReadNext());
                mats[n] = new Material(n, type, name, e, v, rho, fy, fu, other);
            }
            return mats;
        }
        /// <summary>
        /// Reads the Element class
        /// </summary>
        /// <param name="reader">the stream reader</param>
        /// <param name="version">the BELDABEX file version</param>
        /// <returns>the Element class</returns>
        private static Element[] ReadElements(StreamReader reader, int version)
        {
            // Each element spans four lines: the data line, an ignored line, the tab-separated
            // point list and a final ignored line.
            var count = int.Parse(reader.ReadLine().AsSpan(), NumberStyles.Integer);
            var elms = new Element[count];
            var counter = 0;
            for (var n = 0; n < count; n++)
            {
                SplitEnumerator split = reader.ReadLine().AsSpan().EnumerateSplits('\t');

                var storeys = split.ReadNext();
                var etype = (ElementType)int.Parse(split.ReadNext(), NumberStyles.Integer);

                Element elem = Element.CreateFromType(etype);
                if (elem is null) // skip creating a structural row for the element at all
                {
                    // The three remaining lines of a skipped element are consumed so the next pass
                    // starts on a data line. Its slot is not filled and counter does not advance,
                    // so unfilled slots collect at the end of the array as nulls.
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    continue;
                }

                // Ids are 1-based and consecutive over kept elements only.
                elem.Id = counter + 1;

                // A single storey such as 5 sets Floor 5 and, for vertical elements, BottomFloor 4
                // (floor 0 gives 0). A pair such as 5,2 sets Floor 5 and BottomFloor 2.
                var sep = storeys.IndexOf(",");
                if (sep == -1)
                {
                    elem.Floor = int.Parse(storeys, NumberStyles.Integer);
                    if(elem is IVerticalElement ev) ev.BottomFloor = Math.Max(0, elem.Floor - 1);
                }
                else
                {
                    elem.Floor = int.Parse(storeys.Slice(0, sep), NumberStyles.Integer);
                    if (elem is IVerticalElement ev) ev.BottomFloor = int.Parse(storeys.Slice(sep + 1, storeys.Length - (sep + 1)), NumberStyles.Integer);
                }
                elem.Label = int.Parse(split.ReadNext(), NumberStyles.Integer);

                // This one field is the taper factor for frames, the thickness for shells and the
                // pile length for columns marked P.
                var th = AsDouble(split.ReadNext());
                if (elem is Frame f)
                {
                    // Files before version 2, and a value of 0, give an untapered factor of 1.
                    if (version < 2 || th == 0)
                        f.TaperFactor = 1;
                    else f.TaperFactor = th;
                    f.Section = int.Parse(split.ReadNext(), NumberStyles.Integer);
                    f.Angle = AsDouble(split.ReadNext());
                    f.SectionAngle = AsDouble(split.ReadNext());
                    f.Offset = new Node2D(AsDouble(split.ReadNext()), AsDouble(split.ReadNext()));
                    f.MirrorX = bool.Parse(split.ReadNext());
                    f.MirrorY = bool.Parse(split.ReadNext());
                }
                else
                {
                    // Non-frame rows skip the section field, the two angle fields and the two
                    // mirror flags, and read only the offset. This keeps later columns at the same
                    // positions as in frame rows.
                    split.Skip(3);
                    elem.Offset = new Node2D(AsDouble(split.ReadNext()), AsDouble(split.ReadNext()));
                    split.Skip(2);
                }
                if (elem is Shell shell)
                {
                    shell.Thickness = th;
                    shell.Material = int.Parse(split.ReadNext(), NumberStyles.Integer);

                }
                else split.MoveNext();
                // When the last field is present and not empty, it names the bracing type for a
                // Bracing. For a Column, a value starting with P turns the shared value into
                // PileLength and resets the taper factor to 1.
                ReadOnlySpan<char> lastSpan = split.ReadNext();
                if (!lastSpan.IsEmpty)
                {
                    if (elem is Bracing bc) bc.Type = Enum.Parse<BracingType>(lastSpan);
                    else if (elem is Column cc && lastSpan[0] == 'P')
                    {
                        cc.PileLength = th;
                        cc.TaperFactor = 1;
                    }
                }
                reader.ReadLine();

                var points = reader.ReadLine();
                // The point count is the tab count plus one, so three tab-separated numbers give
                // three points.
                var pts = points.Count(x => x is '\t') + 1;
                elem.Points = new int[pts]; // number of points
                split = points.AsSpan().EnumerateSplits('\t');
                for (var m = 0; m < pts; m++)
                {
                    elem.Points[m] = int.Parse(split.ReadNext(), NumberStyles.Integer);
                }
                reader.ReadLine();
                elms[counter] = elem; counter++;
            }
            return elms;
        }
        /// <summary>
        /// Blank fields read as 0. Commas become dots before invariant parsing, so 2,5 reads as
        /// 2.5.
        /// </summary>
        private static double AsDouble(ReadOnlySpan<char> s)
        {
            if (s.IsEmpty || s.IsWhiteSpace()) return 0;
            if (double.TryParse(s.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double v))
                return v;
            throw new FormatException($"Invalid number format: {s}.");
        }

        /// <summary>
        /// An array of bools representing materials used by elements in the model.
        /// </summary>
        public bool[] MaterialUsage()
        {
            // Flags are indexed by material position. A Shell contributes its own material and a
            // Frame contributes its section's material. Other types and null slots give -1 and are
            // ignored.
            var used = new bool[Materials.Length];
            foreach (var el in Elements)
            {
                var id = GetMaterialIndex(el);
                if (id >= 0) used[id] = true;
            }
            return used;
        }

        private int GetMaterialIndex(Element e)
        {
            if (e is Shell sh) return sh.Material;
            if (e is Frame fr) return Sections[fr.Section].Material;
            return -1;
        }
    }
}
