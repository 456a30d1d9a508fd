using System.Runtime.CompilerServices;
using System.Numerics;

namespace ForestEngine.Services;

/// <summary>
/// Index points into the input layer list. FilterCode is 1 for an outlier and 0 for a kept layer.
/// OptimalUFrame is empty when the layer had fewer than 3 points.
/// </summary>
public record LayerMetricsInfo
{
    public int Index { get; init; }
    public double MetricValue { get; init; }
    public int FilterCode { get; init; }
    public Vector2[] OptimalUFrame { get; init; } = [];
}

public class RoundWoodOnVehicleContourSimilarityService
{
    // Main API: подбить оптимальные рамки U/Π для всего стека
    // и пометить слои как выбросы.
    // Возвращает слои в исходном порядке: индекс, метрика, признак выброса и 4 точки рамки
    public IReadOnlyList<LayerMetricsInfo> GetLayerMetrics(
        IReadOnlyList<IReadOnlyList<Vector2>> layers,
        double stdDevMultiplier)
    {
        if (layers == null || layers.Count == 0)
        {
            return [];
        }
        // 1) Считаем оптимальные рамки и их индикаторы
        var optimalFrames = new Vector2[layers.Count][];
        var indicators = new double[layers.Count];

        for (var i = 0; i < layers.Count; i++)
        {
            var frame = ComputeOptimalUFrame(layers[i]);
            // A layer with fewer than 3 points gets an empty frame and indicator 0. That 0 still
            // counts in the mean and std below.
            optimalFrames[i] = frame.Count >= 4 ? frame.ToArray() : [];
            // Индикатор – произведение Xr = b3-b1 и Yr = b2-b1 в системе UV (b1=(0,0)).
            indicators[i] = frame.Count >= 4
                ? (frame[2].X - frame[0].X)*(frame[1].Y - frame[0].Y)
                : 0f;
        }

        // 2) Формируем выбросы
        var layerInfos = new List<LayerMetricsInfo>(layers.Count);
        for (var i = 0; i < layers.Count; i++)
        {
            var value = indicators[i];
            // Statistics cover all layers, the current one included, and use the population std.
            // Example: 8, 8, 8, 20 give mean 11 and std ≈ 5.196. With multiplier 1.5 the band is
            // [3.21, 18.79], so only 20 is flagged.
            var (mean, std) = ComputeMeanAndStd(indicators);
            var sdTimes = stdDevMultiplier*std;
            var low = mean-sdTimes;
            var high = mean+sdTimes;
            // The bounds are strict, so when all values are equal (std 0) nothing is flagged.
            var isOutlier = value < low || value > high;

            layerInfos.Add(new LayerMetricsInfo
            {
                Index = i,
                MetricValue = value,
                FilterCode = isOutlier ? 1 : 0,
                OptimalUFrame = optimalFrames[i]
            });
        }
        // 3) Возвращаем список
        return layerInfos;
    }

    // Подбор оптимальной рамки. Возвращает 4 вершины рамки U (CCW). Если точек меньше трёх — рамки нет.
    private static IReadOnlyList<Vector2> ComputeOptimalUFrame(IReadOnlyList<Vector2> pts)
    {
        if (pts == null || pts.Count < 3)
            return [];

        // Границы «практически касаются» — округляем до 8 знаков, чтобы «почти равные» объединились
        const int roundDecimals = 8;

        // Разбиваем границу на кластеры точек: left-кластер (X <= mid), right (X >= mid) и т.д.
        var (bl, br, bb, bt) =
            ComputeUBoundaries(pts, roundDecimals);

        return
        [
            new Vector2((float)bl, (float)bb),
            new Vector2((float)bl, (float)bt),
            new Vector2((float)br, (float)bt),
            new Vector2((float)br, (float)bb)
        ];
    }

    // Возвращает 4 границы: левую, правую, нижнюю и верхнюю.
    private static (double Left, double Right, double Bottom, double Top) ComputeUBoundaries(
        IReadOnlyList<Vector2> pts, int roundDecimals)
    {
        // Bounding
        var minX = pts.Min(p => p.X);
        var maxX = pts.Max(p => p.X);
        var minY = pts.Min(p => p.Y);
        var maxY = pts.Max(p => p.Y);
        var midX = (minX+maxX)*0.5;
        var midY = (minY+maxY)*0.5;

        List<Vector2> lClusterDraft = pts.Where(p => p.X<= midX).ToList();
        // Points exactly at midX fall into both the left and right clusters. Each distinct rounded
        // Y keeps only its outermost point.
        var bLeft = lClusterDraft.GroupBy(p => Math.Round(p.Y, roundDecimals))
            .Select(g => g.MinBy(p => p.X))
            .ToList();
        // Left weight grows with distance left of mid and distance from mid-height. The 1e-9 terms
        // keep weights positive when a factor is zero.
        var blVal = WeightedMean(bLeft, p=>p.X, p => (midX-p.X+1e-9)*(Math.Abs(p.Y-midY)+1e-9));

        var rClusterDraft = pts.Where(p => p.X>= midX).ToList();
        var bRight = rClusterDraft.GroupBy(p => Math.Round(p.Y, roundDecimals))
            .Select(g => g.MaxBy(p => p.X))
            .ToList();
        // Right weight uses only distance right of mid, unlike the left one.
        var brVal = WeightedMean(bRight, p=>p.X, p => p.X-midX +1e-9);

        List<Vector2> tClusterDraft = pts.Where(p => p.Y>= midY).ToList();
        var bTop = tClusterDraft.GroupBy(p => Math.Round(p.X, roundDecimals))
            .Select(g => g.MaxBy(p => p.Y))
            .ToList();
        var btVal = WeightedMean(bTop, p=>p.Y, p => p.Y-midY +1e-9);

        // Нижняя граница — минимальный Y точек левой и правой границ
        var bbVal = bLeft
            .Concat(bRight)
            .Select(p => p.Y)
            .DefaultIfEmpty(minY)
            .Min();

        if (!bLeft.Any())
            blVal = minX;
        if (!bRight.Any())
            brVal = maxX;
        if (!bTop.Any())
            btVal = maxY;
        return (
            Left:   blVal,
            Right:  brVal,
            Bottom: bbVal,
            Top:    btVal);
    }

    // Взвешенное среднее
    private static double WeightedMean(IReadOnlyList<Vector2> points, Func<Vector2, double> value, Func<Vector2, double> weight)
    {
        // An empty set gives 0. A weight sum not above 1e-20 falls back to the plain average.
        if (points.Count == 0)
            return 0;

        var sumWeights = 0.0;
        var sumValues = 0.0;
        foreach (var p in points)
        {
            var w = weight(p);
            sumWeights += w;
            sumValues += value(p)*w;
        }
        return sumWeights > 1e-20 ? sumValues/sumWeights : points.Select(value).Average();
    }

    /// <summary>
    /// Population variance (divides by n). Empty input gives (0, 0).
    /// </summary>
    private static (double mean, double std) ComputeMeanAndStd(double[] values)
    {
        if (values.Length == 0)
            return (0, 0);
        var mean = values.Average();
        var variance = values.Select(v => (v- mean)*(v-mean)).Average();
        return (mean, Math.Sqrt(variance));
    }
}
