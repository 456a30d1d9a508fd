/*
 * Median and outlier filters for numeric series and 2D point sets. The median overloads widen int
 * and float input to double and share one sorted-middle routine. The statistical filters keep a
 * value or point when its own value, or its mean distance to its nearest neighbours, stays within
 * a multiple of the standard deviation from the mean. The small-segment filter drops points whose
 * cluster is too small, where clusters come from a union-find pass that joins every pair of points
 * within a radius.
 */
using CymeRa.Math.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System;

namespace CymeRa.Math
{
  public static class Filters
  {
    public static double? GetMedian(IEnumerable<Int32> series)
    {
      List<double> doubles = new List<double>();
      foreach (var item in series)
        doubles.Add(item);
      return GetMedian(doubles);
    }
    public static double? GetMedian(this IEnumerable<float> series)
    {
      List<double> doubles = new List<double>();
      foreach (var item in series)
        doubles.Add(item);
      return GetMedian(doubles);
    }

    /// <summary>
    /// Returns null for null or empty input. Otherwise it sorts a copy and takes the middle value
    /// for an odd count, or averages the two middle values for an even count: e.g. {4,1,3,2} sorts
    /// to 1,2,3,4, mid is 2, and Skip(1).Take(2) gives 2 and 3, so the median is 2.5.
    /// </summary>
    public static double? GetMedian(IEnumerable<double> series)
    {
      double? result = null;
      if (series != null && series.Count() > 0)
      {
        result = series.First();
        if (series.Count() > 1)
        {
          var query = (from num in series
                       orderby num
                       select num).ToList();
          var remainder = query.Count % 2;
          var mid = (int)System.Math.Floor((double)query.Count / 2);
          if (remainder > 0)
          {
            result = query.ElementAt(mid);
          }
          else
          {
            result = query.Skip(mid - 1).Take(2).Average();
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Keeps values strictly closer to the mean than multiplier times the population standard
    /// deviation. For example, {1,2,3,10} has mean 4 and squared deviations summing to 50, so the
    /// deviation is sqrt(12.5)≈3.54 and 10, which is 6 away, is dropped. With returnIndexes, the
    /// positions of the kept values are stored instead, converted to float.
    /// </summary>
    public static List<float> ApplyStatisticalFilter(this IEnumerable<float> series, float multiplier = 1, bool returnIndexes = false)
    {
      List<float> result = new List<float>();
      if (series.Any())
      {
        var numberOfValues = series.Count();
        var mean = series.Average();
        var sumOfSquares = 0.0f;
        foreach (var x in series)
          sumOfSquares += (x - mean) * (x - mean);
        double deviation = System.Math.Sqrt(sumOfSquares / numberOfValues);
        var index = 0;
        foreach (var x in series)
        {
          if (System.Math.Abs(x - mean) < deviation * multiplier)
            result.Add(returnIndexes ? index : x);
          index++;
        }
      }
      return result;
    }

    public static List<Vector2> ApplyStatisticalFilter(List<Vector2> vertices, int numberOfNeighbours, float multiplier = 1)
    {
      var result = new List<Vector2>();
      if (vertices == null || vertices.Count == 0)
        return result;

      int count = vertices.Count;
      // With no more points than neighbours, the input list itself is returned rather than a copy.
      if (count <= numberOfNeighbours)
        return vertices;

      var meanDistances = new double[count];
      for (int i = 0; i < count; i++)
      {
        List<double> distances = new List<double>(count - 1);
        for (int j = 0; j < count; j++)
        {
          if (i == j)
            continue;
          distances.Add(Vector2.Distance(vertices[i], vertices[j]));
        }
        distances.Sort();
        // numberOfNeighbours must be at least 1, since Average over an empty sequence throws.
        meanDistances[i] = distances.Take(numberOfNeighbours).Average();
      }

      double mu = meanDistances.Average();
      double sigma = System.Math.Sqrt(meanDistances.Select(d => (d - mu) * (d - mu)).Average());

      // The floor keeps a nonzero band around mu, so means that differ from it only by rounding
      // still pass the inclusive bounds.
      if (sigma < 1e-10)
        sigma = 1e-10;
      double minThreshold = mu - multiplier * sigma;
      double maxThreshold = mu + multiplier * sigma;

      for (int i = 0; i < count; i++)
      {
        if (meanDistances[i] >= minThreshold && meanDistances[i] <= maxThreshold)
          result.Add(vertices[i]);
      }

      return result;
    }

    public static List<Vector2> ApplySmallSegmentsFilter(List<Vector2> vertices, double radius, int minSegmentSize)
    {
      var result = new List<Vector2>();
      if (vertices == null || vertices.Count == 0)
        return result;

      var components = FindConnectedComponents(vertices, radius);
      foreach (var component in components)
      {
        if (component.Count >= minSegmentSize)
        {
          result.AddRange(component);
        }
      }

      return result;
    }

    /// <summary>
    /// Single-linkage clustering: union-find joins every pair within radius, so chains of near
    /// points connect. For example, (0,0),(1,0),(2,0),(10,0) with radius 1.5 give {the first three}
    /// and {(10,0)}. Comparing squared distances avoids square roots, and a distance exactly equal
    /// to radius still joins.
    /// </summary>
    private static List<List<Vector2>> FindConnectedComponents(List<Vector2> vertices, double radius)
    {
      var result = new List<List<Vector2>>();
      if (vertices == null || vertices.Count == 0)
        return result;

      int count = vertices.Count;
      int[] parent = new int[count];
      for (int i = 0; i < count; i++)
      {
        parent[i] = i;
      }

      double radiusSquared = radius * radius;

      for (int i = 0; i < count; i++)
      {
        for (int j = i + 1; j < count; j++)
        {
          if (Vector2.DistanceSquared(vertices[i], vertices[j]) <= radiusSquared)
          {
            Union(i, j);
          }
        }
      }

      Dictionary<int, List<Vector2>> componentsDict = new Dictionary<int, List<Vector2>>();
      for (int i = 0; i < count; i++)
      {
        int root = Find(i);
        if (!componentsDict.TryGetValue(root, out var list))
        {
          list = new List<Vector2>();
          componentsDict[root] = list;
        }
        list.Add(vertices[i]);
      }

      return componentsDict.Values.ToList();

      int Find(int i)
      {
        // Path compression: each node visited is repointed straight at its root, which shortens
        // later lookups.
        if (parent[i] != i)
        {
          parent[i] = Find(parent[i]);
        }
        return parent[i];
      }

      void Union(int i, int j)
      {
        int rootI = Find(i);
        int rootJ = Find(j);
        if (rootI != rootJ)
        {
          parent[rootI] = rootJ;
        }
      }
    }
  }
}
