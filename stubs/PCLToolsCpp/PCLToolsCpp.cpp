// Stand-in for the native PCLToolsCpp library (Point Cloud Library filters; not served by any registry):
// only the statistical outlier filter that ForestEngine calls. For every point the mean distance to its
// k nearest neighbours is found (k-d tree); points whose mean lies beyond mean + deviation x standard
// deviation of all those means are removed, as PCL's StatisticalOutlierRemoval does.
#include <algorithm>
#include <cmath>
#include <queue>
#include <vector>

extern "C" {

enum pcl_result_enum { SR_SUCCESS = 0, SR_PCL_IO_ERROR = 1 };

struct point_info { float x, y, z; unsigned char r, g, b, a; };

struct statisticaloutlier_filtering_info { int neighbours_number; double deviation_threshold; };

}

static statisticaloutlier_filtering_info g_info = { 50, 1.0 };

namespace {

struct KdTree
{
    const point_info* points;
    std::vector<int> index;

    static float Coordinate(const point_info& p, int axis) { return axis == 0 ? p.x : axis == 1 ? p.y : p.z; }

    KdTree(const point_info* data, int count) : points(data), index(count)
    {
        for (int i = 0; i < count; i++) index[i] = i;
        Build(0, count, 0);
    }

    // The median of [begin, end) on the axis stands in the middle; each half is built on the next axis.
    void Build(int begin, int end, int axis)
    {
        if (end - begin < 2) return;
        int middle = (begin + end) / 2;
        std::nth_element(index.begin() + begin, index.begin() + middle, index.begin() + end,
            [&](int a, int b) { return Coordinate(points[a], axis) < Coordinate(points[b], axis); });
        Build(begin, middle, (axis + 1) % 3);
        Build(middle + 1, end, (axis + 1) % 3);
    }

    // Keeps the k smallest squared distances from p (itself left out) in a max-heap.
    void Search(int begin, int end, int axis, int self, int k, std::priority_queue<float>& nearest) const
    {
        if (begin >= end) return;
        int middle = (begin + end) / 2;
        const point_info& p = points[self];
        const point_info& q = points[index[middle]];
        if (index[middle] != self)
        {
            float dx = p.x - q.x, dy = p.y - q.y, dz = p.z - q.z;
            float d = dx * dx + dy * dy + dz * dz;
            if ((int)nearest.size() < k) nearest.push(d);
            else if (d < nearest.top()) { nearest.pop(); nearest.push(d); }
        }
        float delta = Coordinate(p, axis) - Coordinate(q, axis);
        int next = (axis + 1) % 3;
        if (delta < 0) Search(begin, middle, next, self, k, nearest);
        else Search(middle + 1, end, next, self, k, nearest);
        if ((int)nearest.size() < k || delta * delta < nearest.top())
        {
            if (delta < 0) Search(middle + 1, end, next, self, k, nearest);
            else Search(begin, middle, next, self, k, nearest);
        }
    }
};

}

extern "C" {

pcl_result_enum SetStatisticalOutlierFilteringInfo(statisticaloutlier_filtering_info* info)
{
    if (info == nullptr || info->neighbours_number <= 0) return SR_PCL_IO_ERROR;
    g_info = *info;
    return SR_SUCCESS;
}

// With poutdata null only *sizeoutdata is set: the number of points kept; then poutdata receives them.
pcl_result_enum StatisticalOutlierFilteringV2(const point_info* pindata, int sizeindata, point_info* poutdata, int* sizeoutdata)
{
    if (pindata == nullptr || sizeindata <= 0 || sizeoutdata == nullptr) return SR_PCL_IO_ERROR;
    KdTree tree(pindata, sizeindata);
    int k = std::min(g_info.neighbours_number, sizeindata - 1);
    std::vector<double> meanDistances(sizeindata, 0.0);
    for (int i = 0; i < sizeindata && k > 0; i++)
    {
        std::priority_queue<float> nearest;
        tree.Search(0, sizeindata, 0, i, k, nearest);
        double sum = 0;
        for (; !nearest.empty(); nearest.pop()) sum += std::sqrt(nearest.top());
        meanDistances[i] = sum / k;
    }
    double mean = 0, squares = 0;
    for (double d : meanDistances) { mean += d; squares += d * d; }
    mean /= sizeindata;
    double deviation = sizeindata > 1 ? std::sqrt(std::max(0.0, (squares - sizeindata * mean * mean) / (sizeindata - 1))) : 0;
    double threshold = mean + g_info.deviation_threshold * deviation;
    int kept = 0;
    for (int i = 0; i < sizeindata; i++)
    {
        if (meanDistances[i] > threshold) continue;
        if (poutdata != nullptr) poutdata[kept] = pindata[i];
        kept++;
    }
    *sizeoutdata = kept;
    return SR_SUCCESS;
}

}
