/*
 * Fixed file names and relative paths for settings, results, wood lists, report templates and the
 * report output. The subpaths use backslash separators, so they resolve as folders on Windows.
 */
namespace ForestEngine.Shared.Models;

public static class SharedConstants
{
    public const string SettingsFileName = @"settings.xml";
    public const string MeasureResultFileName = @"data.xml";
    public const string WoodSortsFileName = @"Lists\WoodSorts.txt";
    public const string WoodSpeciesFileName = @"Lists\WoodSpecies.txt";
    public const string HeaderWoodReportTemplateFile = @"ReportTemplates\HeaderWoodTemplate.htmlt";
    public const string DataWoodReportTemplateFile = @"ReportTemplates\DataWoodTemplate.htmlt";
    public const string FooterWoodReportTemplateFile = @"ReportTemplates\FooterWoodTemplate.htmlt";
    public const string ReportFile = @"Report.html";
}
