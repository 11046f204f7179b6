using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Program keeps the paths in static fields, and some tests set the console and working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSCADtoIFC.Tests;

/// <summary>
/// Builds BELDABEX model files for the tests, with '|' for the tab between fields, and converts
/// them through Program.Main.
/// </summary>
internal static class ModelFile
{
    public const string Head = "VERSION\n2\nFLOORS\n2\n  FLOOR\nФундамент|0\n  FLOOR\nЭтаж 1|300\n  FLOOR\nЭтаж 2|600\nFRAME\n"
        + "POINTS\n10\n1|0|0|0\n2|600|0|0\n3|600|500|0\n4|0|500|0\n5|200|200|0\n6|300|200|0\n7|300|300|0\n8|200|300|0\n9|400|0|0\n10|400|500|0\n"
        + "GRIDLINES\n2|0\nA|1|4\n1|1|2\n";

    public const string Sections = "SECTIONS\n1\nC30x30|R|0|30|0|30|0|0|0|0|0|0|0|False|0\n"
        + "IPE300|I|1|30|0.71|15|1.07|15|1.07|1.5|0|53.8|0|False|1\n";

    public const string Materials = "MATERIALS\n1\nC30/37|25|30|2.9|33|0.2|0.0035|Concrete\nS235|78.5|235|360|210|0.3|0|Steel\n";

    /// <summary>
    /// One element: its row of fields, then the three lines after it, the second of them listing
    /// its points.
    /// </summary>
    public static string Element(string fields, string points) => $"{fields}\n\n{points}\n\n";

    public static string Elements(params string[] elements) => $"ELEMENTS\n{elements.Length}\n" + string.Concat(elements);

    public static string Model(params string[] elements) => Head + Sections + Materials + Elements(elements);

    /// <summary>
    /// Reads the model as the program does.
    /// </summary>
    public static BELDABEX Read(string text)
    {
        var model = new BELDABEX();
        Assert.True(model.Read(Write(text)));
        return model;
    }

    /// <summary>
    /// Writes the model in code page 1251 into a new folder and returns its path.
    /// </summary>
    public static string Write(string text)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("pscad").FullName, "model.txt");
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        File.WriteAllText(path, text.Replace('|', '\t'), Encoding.GetEncoding(1251));
        return path;
    }

    /// <summary>
    /// Converts the model through Program.Main and returns the IFC file's lines, with \X2\
    /// escapes read back into characters.
    /// </summary>
    public static string[] Convert(string text, params string[] logLevel)
    {
        var input = Write(text);
        var output = Path.ChangeExtension(input, ".ifc");
        Program.Main([input, output, .. logLevel]);
        return ReadIfc(output);
    }

    public static string[] ReadIfc(string ifcPath) => File.ReadAllLines(ifcPath)
        .Select(l => Regex.Replace(l, @"\\X2\\([0-9A-F]{4})\\X0\\", m => ((char)System.Convert.ToInt32(m.Groups[1].Value, 16)).ToString()))
        .ToArray();

    /// <summary>
    /// The lines that hold an entity of the given type, e.g. "IFCWALL".
    /// </summary>
    public static string[] Of(this string[] ifc, string entity) => ifc.Where(l => l.Contains($"={entity}(")).ToArray();

    /// <summary>
    /// The "#n" reference of the entity on a line.
    /// </summary>
    public static string Ref(string line) => line[..line.IndexOf('=')];
}
