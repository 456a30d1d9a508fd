/*
 * Computes per-point feature records through native calls, either from a file path or from an
 * in-memory list of points, and unpacks the unmanaged result array into a
 * List<point_feature_info>. The file variant asks for the record count first, allocates, and calls
 * again to fill the buffer. The list variant packs its input into a contiguous unmanaged array and
 * sizes the output to one record per input point, so it needs a single native call. The file
 * variant returns false on a missing file or a zero count, while the list variant returns true
 * with an empty list when given no points.
 */
using static PCLToolsCSharp.PCLToolsData;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PCLToolsCSharp
{
    public static class PCLFeatures
    {
        /// <summary>
        /// Both GetNormalsV1 calls get the same file name; the first passes IntPtr.Zero and only
        /// its count is used, the second writes count records into the new buffer.
        /// </summary>
        public static bool GetNormals(string filename, ref List<point_feature_info> outdata)
        {
            bool result = true;
            outdata = new List<point_feature_info>();
            if (System.IO.File.Exists(filename))
            {
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfFeatureInfo = Marshal.SizeOf(typeof(point_feature_info));
                int count = 0;
                if (result)
                {
                    result = PCLToolsImport.GetNormalsV1(filename, ptrOutdata, ref count) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    if (count > 0)
                    {
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfFeatureInfo * count);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // The count is passed by ref again, and the copy loop below reads as many
                    // records as this second call reports.
                    result = PCLToolsImport.GetNormalsV1(filename, ptrOutdata, ref count) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < count; i++)
                    {
                        point_feature_info info = (point_feature_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfFeatureInfo, typeof(point_feature_info));
                        outdata.Add(info);
                    }
                }

                Marshal.FreeHGlobal(ptrOutdata);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// An empty input list skips all native work and returns true with outdata empty; a null
        /// list throws as soon as Count is read.
        /// </summary>
        public static bool GetNormals(List<point_info> indata, ref List<point_feature_info> outdata)
        {
            bool result = true;
            int inputCount = indata.Count;
            outdata = new List<point_feature_info>();
            if (inputCount > 0)
            {
                IntPtr ptrIndata = IntPtr.Zero;
                IntPtr ptrOutdata = IntPtr.Zero;
                int inputSize = Marshal.SizeOf(typeof(point_info));
                int outputSize = Marshal.SizeOf(typeof(point_feature_info));

                if (result)
                {
                    // Input points are stored back to back, point i at offset i * inputSize,
                    // forming the array the native call reads along with inputCount.
                    ptrIndata = Marshal.AllocHGlobal(inputSize * inputCount);
                    for (int i = 0; i < inputCount; i++)
                    {
                        Marshal.StructureToPtr(indata[i], ptrIndata + i * inputSize, true);
                    }
                }

                if (result)
                {
                    // GetNormalsV2 returns no count, so the output is sized for and read as
                    // exactly one feature record per input point.
                    ptrOutdata = Marshal.AllocHGlobal(outputSize * inputCount);
                    result = true;
                }

                if (result)
                {
                    result = PCLToolsImport.GetNormalsV2(ptrIndata, inputCount, ptrOutdata) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    for (int i = 0; i < inputCount; i++)
                    {
                        point_feature_info info = (point_feature_info)Marshal.PtrToStructure(ptrOutdata + i * outputSize, typeof(point_feature_info));
                        outdata.Add(info);
                    }
                }

                // Both buffers are released only after the records have been copied out, and this
                // runs whether or not the native call succeeded.
                Marshal.FreeHGlobal(ptrIndata);
                Marshal.FreeHGlobal(ptrOutdata);


            }

            return result;
        }
    }
}
