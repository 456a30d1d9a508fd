using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeRa.Math.Extensions
{
    /// <summary>
    /// Collection Extensions
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Calculates the Median
        /// </summary>
        public static double? GetMedian(this IEnumerable<double> inputPoints)
        {
            // Null or empty input gives null. The sequence is enumerated several times, so a
            // deferred query runs once per pass.
            double? result = null;

            if (inputPoints != null && inputPoints.Count() > 0)
            {
                // A single value is its own median.
                result = inputPoints.First();
                if (inputPoints.Count() > 1)
                {
                    List<double> sortedPoints = inputPoints.OrderBy(x => x).ToList();

                    // An odd count takes the middle value and an even count averages the two
                    // middle ones: {3, 1, 2} gives 2, and {4, 1, 3, 2} gives (2 + 3) / 2 = 2.5.
                    int remainder = sortedPoints.Count % 2;
                    int midpointIndex = (int)System.Math.Floor((sortedPoints.Count / 2.0));
                    if (remainder > 0)
                    {
                        //--- extract middle value
                        result = sortedPoints.ElementAt(midpointIndex);
                    }
                    else
                    {
                        //--- calculate average of the two middle values
                        result = sortedPoints.Skip(midpointIndex - 1).Take(2).Average();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates the mode. But if there is more than one mode it averages all those mode values together.
        /// </summary>
        public static double? GetMode(this IEnumerable<double> inputPoints)
        {
            // Returns null for null or empty input.
            double? result = null;

            if (inputPoints != null && inputPoints.Count() > 0)
            {
                //--- Create a dictionary of unique numbers and their occurance count
                Dictionary<int, int> countedNumbers = new();
                foreach (var number in inputPoints)
                {
                    // The cast truncates toward zero, so 2.9 and 2.1 both count as 2 and -0.5
                    // counts as 0; the mode is taken over whole numbers.
                    int numberToCheck = (int)number;

                    //--- if the number exists, incremental the dictionary entry value
                    int count = 1;
                    if (countedNumbers.ContainsKey(numberToCheck))
                    {
                        //--- get the existing count
                        count = countedNumbers[numberToCheck];
                        countedNumbers[numberToCheck] = count + 1;
                    }
                    else
                    {
                        countedNumbers.Add(numberToCheck, count);
                    }
                }

                //--- get the highest count from the dictionary
                var highestCount = countedNumbers.Max(i => i.Value);

                //--- get all the entries with the same count
                List<int> maxEntries = new();
                // Tied values are averaged: {1, 1, 3, 3, 5} gives 2, which need not appear in the
                // input.
                foreach (var kvIndex in countedNumbers)
                {
                    if (kvIndex.Value == highestCount)
                    {
                        maxEntries.Add(kvIndex.Key);
                    }
                }

                //--- make sure we have one, and return the averaged value
                if (maxEntries.Any())
                {
                    result = maxEntries.Average();
                }
            }

            return result;
        }
    }
}
