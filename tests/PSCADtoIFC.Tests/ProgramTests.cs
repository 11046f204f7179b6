/*
 * Starts Program.Main the way a user would: with no arguments, with a model that lacks materials,
 * and with a log level. The fields keep the console streams and the working folder. The
 * constructor sends console output into a StringWriter that the tests read, and Dispose puts all
 * three back.
 */
using System;
using System.IO;
using Xunit;
using static PSCADtoIFC.Tests.ModelFile;

namespace PSCADtoIFC.Tests;

/// <summary>
/// Program.Main as a user starts it.
/// </summary>
public class ProgramTests : IDisposable
{
    private const string Column = "1|5|1|0|0|0|0|0|0|False|False|0|-";

    private readonly TextWriter _out = Console.Out;
    private readonly TextReader _in = Console.In;
    private readonly string _folder = Environment.CurrentDirectory;
    private readonly StringWriter _console = new();

    public ProgramTests() => Console.SetOut(_console);

    public void Dispose()
    {
        Console.SetOut(_out);
        Console.SetIn(_in);
        Environment.CurrentDirectory = _folder;
    }

    [Fact]
    public void WithNoArgumentsAsksForTheInputAndWritesTheIfcBesideIt()
    {
        var input = Write(Model(Element(Column, "3")));
        // The input path is typed as one line on standard input, which answers the prompt when
        // there are no arguments.
        Console.SetIn(new StringReader(input + "\n"));

        Program.Main([]);

        Assert.Contains("BELDABEX input file:", _console.ToString());
        Assert.Single(ReadIfc(Path.ChangeExtension(input, ".ifc")).Of("IFCCOLUMN"));
    }

    [Fact]
    public void ModelWithoutMaterialsTakesMaterialsTxtFromTheWorkingFolder()
    {
        // A fresh working folder holds Materials.txt, which lists two materials without the
        // MATERIALS heading. The model's Materials block is removed, so C25/30 can only come from
        // this file.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory("pscad").FullName;
        File.WriteAllText("Materials.txt", "1\nC25/30\t25\t25\t2.6\t31\t0.2\t0\tConcrete\nS355\t78.5\t355\t470\t210\t0.3\t0\tSteel\n");

        var ifc = Convert(Model(Element(Column, "3")).Replace(Materials, ""));

        Assert.Contains("'C25/30'", Assert.Single(ifc.Of("IFCMATERIAL")));
    }

    [Theory]
    [InlineData("DEBUG", true)]
    [InlineData("loud", false)]
    public void ThirdArgumentSetsTheLogLevel(string level, bool counts)
    {
        // The level goes in as the third argument, after input and output. DEBUG adds the element
        // count line, while with "loud" that line is absent but the run still ends with Done.
        Convert(Model(Element(Column, "3")), level);

        Assert.Contains("Done.", _console.ToString());
        Assert.Equal(counts, _console.ToString().Contains("1 Elements"));
    }
}
