/*
 * Reads a BELDABEX model and writes it as an IFC file through XbimConverter. The arguments are the
 * input path, which is asked for on the console when absent, an optional output path and an
 * optional log level. Without an output path, the input path with its extension changed to .ifc is
 * used. Messages go to the console and to a file in the temp folder. After the conversion attempt,
 * the model's block counts are logged at Debug and their contents at Verbose.
 */
using PSCADtoIFC;
using BELDABEX.Models;

using System;
using System.IO;
using System.Linq;
using System.Text;

using Serilog;
using Serilog.Events;
using Serilog.Context;
using Serilog.Core;

namespace PSCADtoIFC
{
    public class Program
    {
        static string _beldabexPath = string.Empty;
        static string _ifcPath = string.Empty;

        public static void Main(string[] args)
        {
            // The switch is kept so that the third argument can change the level after the logger
            // is built. Because of that, the two path messages are always written at Information.
            var levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information) { MinimumLevel = LogEventLevel.Information };
            using var log = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .WriteTo.Console()
                .WriteTo.File(Path.GetTempPath() + "PSCADtoIFC-log.txt",
                              fileSizeLimitBytes: 1000000, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 31, shared: true, flushToDiskInterval: TimeSpan.FromSeconds(1))
                .CreateLogger();

            if (args.Length > 0) _beldabexPath = args[0]; 
            else
            {
                Console.WriteLine("BELDABEX input file:");
                _beldabexPath = Console.ReadLine();
            }

            log.Information("BELDABEX input file: {BeldabexPath}", _beldabexPath);

            if (args.Length > 1) _ifcPath = args[1];
            else
                _ifcPath = Path.ChangeExtension(_beldabexPath, ".ifc");

            log.Information("IFC output file: {IfcPath}", _ifcPath);

            // The level name is matched without regard to letter case, and an unknown name keeps
            // Information.
            if (args.Length > 2)
                switch (args[2].ToLower())
                {
                    case "debug": levelSwitch.MinimumLevel = LogEventLevel.Debug; break;
                    case "verbose": levelSwitch.MinimumLevel = LogEventLevel.Verbose; break;
                    case "information": levelSwitch.MinimumLevel = LogEventLevel.Information; break;
                    case "warning": levelSwitch.MinimumLevel = LogEventLevel.Warning; break;
                    case "error": levelSwitch.MinimumLevel = LogEventLevel.Error; break;
                    case "fatal": levelSwitch.MinimumLevel = LogEventLevel.Fatal; break;
                }


            var beldabex = new BELDABEX();
            // A file that Read cannot read ends the run once Read has reported it. Conversion
            // failures are logged as fatal instead of ending the process, so the summary below
            // still runs.
            try
            {
                log.Information("Reading input file...");
                if (!beldabex.Read(_beldabexPath)) return;

                var converter = new XbimConverter(beldabex, _ifcPath);

                log.Information("Writing IFC file...");
                converter.Convert();
                log.Information("Done.");
            }
            catch (Exception ex)
            {
                log.Fatal(ex, "Error reading BELDABEX file.");
            }

            // These lines also run after a conversion failure but show only at Debug or Verbose.
            // They read the Length of every array, so every block must have been read.
            log.Debug("Version: {Version}", beldabex.Version);
            log.Debug("{Count} Materials", beldabex.Materials.Length);
            log.Verbose("{Materials}", string.Join("\n", beldabex.Materials));
            log.Debug("{Count} Points", beldabex.Points.Length);
            log.Verbose("{Points}", string.Join("\n", beldabex.Points));
            log.Debug("{Count} Gridlines", beldabex.Gridlines.Length);
            log.Verbose("{Gridlines}", string.Join("\n", beldabex.Gridlines));
            log.Debug("{Count} Floors", beldabex.Floors.Length);
            log.Verbose("{Floors}", string.Join("\n", beldabex.Floors));
            log.Debug("{Count} Sections", beldabex.Sections.Length);
            log.Verbose("{Sections}", string.Join("\n", beldabex.Sections.AsEnumerable()));
            log.Debug("{Count} Elements", beldabex.Elements.Length);
            log.Verbose("{Elements}", string.Join("\n", beldabex.Elements.AsEnumerable()));

            Log.CloseAndFlush();
        }
    }
}
