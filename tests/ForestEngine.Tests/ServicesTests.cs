/*
 * Round-trips the program's XML persistence. MeterData and RangeMarker lists go through
 * XmlHelperModel, and settings go through SettingsServiceModel with save, load, clone, locked,
 * corrupt and missing files. The last test checks that HASP validation fails with a HaspNotFound
 * error in the test environment. Each test instance gets its own temporary directory, which
 * Dispose deletes.
 */
using System.Numerics;
using CymeRa.Math.Geometry;
using CymeRa.Services.Models;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;

namespace ForestEngine.Tests;

public class ServicesTests : IDisposable
{
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void MeterDataSavesAndLoads()
    {
        // The nested initializers add to the MeterInfo object and ManualActions list that
        // MeterData already holds, rather than assigning new ones.
        var data = new MeterData { MeterInfo = { Login = "op", ManualActions = { new ManualAction { StackIndex = 1, ActionType = ManualActionType.None } } } };
        data.Packs.Add(new Pack
        {
            SelectedMeasureID = 101, TreeType = "pine", LowerBaseLevel = 12.5,
            Measures = [new Measure { Id = 101, Width = 250, Height = 180, Length = 400, DenseVolume = 7.5 }],
            MetricMarkers = new DimensionMarkers { Width = new RangeMarker(0, 0), Height = new RangeMarker(12.5, 192.5), Length = new RangeMarker(30, 430) }
        });
        // A second pack with only TreeType set checks that a mostly default pack survives the
        // round trip and keeps its place in the list.
        data.Packs.Add(new Pack { TreeType = "birch" });
        data.Rails.Add(new RailModel { Tag = 2, Range = new Range3Model { Min = new Vector3(1, 2, 3), Max = new Vector3(4, 5, 6) } });
        var path = Path.Combine(_dir, "data.xml");

        // The loaded object is checked field by field because the assertions must cover nested
        // lists, tuples of values and vectors, not one reference.
        Assert.True(XmlHelperModel<MeterData>.SaveToFile(path, data));
        var loaded = XmlHelperModel<MeterData>.LoadFromFile(path);

        Assert.Equal("op", loaded.MeterInfo.Login);
        Assert.Equal(1, Assert.Single(loaded.MeterInfo.ManualActions).StackIndex);
        Assert.Equal(new[] { "pine", "birch" }, loaded.Packs.Select(p => p.TreeType));
        var pack = loaded.Packs[0];
        Assert.Equal((101, 12.5), (pack.SelectedMeasureID, pack.LowerBaseLevel));
        var measure = Assert.Single(pack.Measures);
        Assert.Equal((101, 250d, 180d, 400d, 7.5), (measure.Id, measure.Width, measure.Height, measure.Length, measure.DenseVolume));
        // Each RangeMarker built from a start and an end is read back through Start.X and End.X.
        // The length marker (30, 430) must return as those two values.
        Assert.Equal((30d, 430d, 12.5, 192.5), (pack.MetricMarkers.Length.Start.X, pack.MetricMarkers.Length.End.X, pack.MetricMarkers.Height.Start.X, pack.MetricMarkers.Height.End.X));
        var rail = Assert.Single(loaded.Rails);
        Assert.Equal((2, new Vector3(1, 2, 3), new Vector3(4, 5, 6)), (rail.Tag, rail.Range.Min, rail.Range.Max));
    }

    [Fact]
    public void RangeMarkersInARowLoad()
    {
        var path = Path.Combine(_dir, "markers.xml");
        Assert.True(XmlHelperModel<List<RangeMarker>>.SaveToFile(path, [new RangeMarker(1, 2), new RangeMarker(3, 4)]));
        // The load runs on a task with a 10 second limit, so a load that hangs fails the test
        // instead of blocking the whole run.
        var load = Task.Run(() => XmlHelperModel<List<RangeMarker>>.LoadFromFile(path));
        Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(new[] { (1d, 2d), (3d, 4d) }, load.Result.Select(m => (m.Start.X, m.End.X)));
    }

    [Fact]
    public void BrokenXmlLoadsAsNull()
    {
        var path = Path.Combine(_dir, "data.xml");
        // The XML is cut off after its opening tags, and LoadFromFile must return null for it
        // rather than throw.
        File.WriteAllText(path, "<MeterData><Packs>");
        Assert.Null(XmlHelperModel<MeterData>.LoadFromFile(path));
    }

    [Fact]
    public void SettingsSaveAndLoad()
    {
        var path = Path.Combine(_dir, "settings.xml");
        var service = new SettingsServiceModel<SettingsModel>(path);
        var settings = new SettingsModel();
        settings.RoundWoodOnVehicleSettings.StackSptitterSettings.NominalLengths = "300,500";
        Assert.True(service.Save(settings));

        var loaded = new SettingsModel();
        // Load takes the settings by ref, and after it the caller's object must carry the saved
        // NominalLengths.
        service.Load(ref loaded);
        Assert.Equal("300,500", loaded.RoundWoodOnVehicleSettings.StackSptitterSettings.NominalLengths);
        // FileShare.None holds an exclusive lock on the file while Save runs, and Save must then
        // return false.
        using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) // a locked file is not saved, and the caller hears of it
            Assert.False(service.Save(settings));
    }

    [Fact]
    public void CorruptSettingsFileKeepsTheCallersSettings()
    {
        var path = Path.Combine(_dir, "settings.xml");
        // The file holds truncated XML, and after Load the caller's reference must still be
        // non-null.
        File.WriteAllText(path, "<SettingsModel><RoundWoodOnVehicleSettings>");
        var settings = new SettingsModel();
        new SettingsServiceModel<SettingsModel>(path).Load(ref settings);
        Assert.NotNull(settings);
    }

    [Fact]
    public void ClonedSettingsKeepEveryValue()
    {
        var settings = new SettingsModel();
        settings.RoundWoodOnVehicleSettings.RailRecognizerSettings.BinSize = 8;
        settings.RoundWoodOnVehicleSettings.RailRecognizerSettings.SaveOutput = true;
        settings.RoundWoodOnVehicleSettings.StackSptitterSettings.NominalLengths = "300";

        // Clone returns object, so a cast is needed to reach the typed settings. BinSize and
        // SaveOutput are checked as one tuple.
        var clone = (SettingsModel)settings.Clone();
        Assert.Equal((8, true), (clone.RoundWoodOnVehicleSettings.RailRecognizerSettings.BinSize, clone.RoundWoodOnVehicleSettings.RailRecognizerSettings.SaveOutput));
        // Calling Clone through the SplitterSettingsModel type must still produce a
        // StackSplitterSettingsModel carrying its NominalLengths.
        SplitterSettingsModel splitter = clone.RoundWoodOnVehicleSettings.StackSptitterSettings;
        Assert.Equal("300", Assert.IsType<StackSplitterSettingsModel>(splitter.Clone()).NominalLengths);
    }

    [Fact]
    public void MissingSettingsFileGetsTheDefaults()
    {
        var path = Path.Combine(_dir, "settings.xml");
        var settings = new SettingsModel();
        new SettingsServiceModel<SettingsModel>(path).Load(ref settings);
        // The path did not exist before Load, yet a file is read back from it here. That file must
        // hold the default NominalLengths of "400,550,600".
        Assert.Equal("400,550,600", XmlHelperModel<SettingsModel>.LoadFromFile(path).RoundWoodOnVehicleSettings.StackSptitterSettings.NominalLengths);
    }

    [Fact]
    public void HaspRefuses()
    {
        // With no HASP key found in the test environment, validation must fail, and the error text
        // must name HaspNotFound.
        Assert.False(SharedSafety.HaspValidate(out var error));
        Assert.Equal("HASP error: HaspNotFound", error);
    }
}
