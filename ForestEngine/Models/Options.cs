/*
 * Holds the command-line arguments that the CommandLine library parses: measurement mode,
 * measurement directory and access mode, plus an optional login and output file name.
 */
using CommandLine;
using ForestEngine.Shared.Models;

namespace ForestEngine.Models;

public class Options
{
    /// <summary>
    /// Each Option attribute ties a short flag and a long name, such as -m or --mode, to the
    /// property below.
    /// </summary>
    [Option('m', "mode", Default = MeasurementMode.RoundWoodOnVehicle,
        Required = true, HelpText = "Set measurement mode.")]
    public MeasurementMode MeasurementMode { get; set; }

    [Option('d', "dir", Default = "",
        Required = true, HelpText = "Set measurement dir.")]
    public string? MeasurementDir { get; set; }

    [Option('a', "access", Default = AccessMode.Edit,
        Required = true, HelpText = "Set access mode.")]
    public AccessMode Access { get; set; }

    [Option('l', "login", Default = "",
        Required = false, HelpText = "Set login.")]
    public string? Login { get; set; }

    [Option('o', "output", Default = "",
        Required = false, HelpText = "Output file name.")]
    public string? OutputFileName { get; set; }
}
