/*
 * Exposes three native point-cloud filters (radius outlier, statistical outlier and voxel grid),
 * each with a getter and setter for its parameter struct and two run methods, one reading from a
 * file and one taking a List<point_info>. Getters and setters move a single struct through a
 * one-struct unmanaged block. Run methods call the native filter twice, first with a zero buffer
 * to learn how many points remain, then into a buffer sized for that many points, and finally
 * unmarshal those points into outdata. Every method returns false when allocation or a native call
 * fails, and unmanaged blocks are freed before it returns.
 */
using static PCLToolsCSharp.PCLToolsData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PCLToolsCSharp
{
    public static class PCLFiltering
    {
        /// <summary>
        /// Reads the current radius outlier parameters from the native side into info; info keeps
        /// its prior value if the native call fails.
        /// </summary>
        public static bool GetRadiusOutlierFilteringInfo(ref radiusoutlier_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (result)
            {
                try
                {
                    // Allocation failure becomes a false result; ptrInfo stays zero, so the
                    // unconditional free below releases nothing.
                    ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(radiusoutlier_filtering_info)));
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }
            if (result)
            {
                if (PCLToolsImport.GetRadiusOutlierFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (radiusoutlier_filtering_info)Marshal.PtrToStructure(ptrInfo, typeof(radiusoutlier_filtering_info));
                }
                else
                {
                    result = false;
                }
            }

            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// When info.IsEmpty() is true no block is made, result stays true and the native setter
        /// receives IntPtr.Zero; otherwise info is marshalled into a fresh block first.
        /// </summary>
        public static bool SetRadiusOutlierFilteringInfo(radiusoutlier_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (!info.IsEmpty())
            {
                if (result)
                {
                    try
                    {
                        ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(radiusoutlier_filtering_info)));
                        result = true;
                        Marshal.StructureToPtr(info, ptrInfo, true);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                    }
                }
            }
            if (result)
            {
                result = PCLToolsImport.SetRadiusOutlierFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }
            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// Filters the cloud stored in filename. Returns false for a missing file, a failed native
        /// call, or a filter that keeps zero points; outdata is always replaced by a new list,
        /// which stays empty unless the final copy runs.
        /// </summary>
        public static bool RadiusOutlierFiltering(string filename, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (File.Exists(filename))
            {
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;
                if (result)
                {
                    // Sizing pass: ptrOutdata is still IntPtr.Zero here and only outCount is used
                    // from this call.
                    result = PCLToolsImport.RadiusOutlierFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        // For example, an outCount of 500 with a 16-byte point struct gives an
                        // 8000-byte buffer.
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // The filter runs on the file a second time, now writing into the buffer;
                    // outCount is refreshed by ref and bounds the copy loop below.
                    result = PCLToolsImport.RadiusOutlierFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        // Point i is read from the base plus i * sizeOfPointInfo.
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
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
        /// Packs indata into unmanaged memory, runs the two-pass filter on it and returns the
        /// points that remain. An empty input list returns true with an empty outdata, while a
        /// filter that leaves zero points returns false.
        /// </summary>
        public static bool RadiusOutlierFiltering(List<point_info> indata, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (indata.Count > 0)
            {
                IntPtr ptrIndata = IntPtr.Zero;
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;

                if (result)
                {
                    // The input array holds indata.Count contiguous point_info records and is
                    // passed unchanged to both native calls.
                    ptrIndata = Marshal.AllocHGlobal(sizeOfPointInfo * indata.Count);
                    for (int i = 0, count = indata.Count; i < count; i++)
                    {
                        Marshal.StructureToPtr(indata[i], ptrIndata + i * sizeOfPointInfo, true);
                    }
                }

                if (result)
                {
                    // Sizing pass with a zero output buffer; the native side reports the number of
                    // remaining points in outCount.
                    result = PCLToolsImport.RadiusOutlierFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // Same input as the sizing pass, so the count reported here is expected to
                    // match the size of the buffer.
                    result = PCLToolsImport.RadiusOutlierFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
                        outdata.Add(info);
                    }
                }

                // Both blocks are freed on every path that reaches here; ptrOutdata is still zero
                // if sizing failed or yielded no points.
                Marshal.FreeHGlobal(ptrIndata);
                Marshal.FreeHGlobal(ptrOutdata);
            }
            return result;
        }

        /// <summary>
        /// Statistical outlier counterpart of the radius getter: one block is filled natively and
        /// copied into info only on success.
        /// </summary>
        public static bool GetStatisticalOutlierFilteringInfo(ref statisticaloutlier_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (result)
            {
                try
                {
                    // A caught allocation failure leaves ptrInfo at zero and skips the native
                    // read.
                    ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(statisticaloutlier_filtering_info)));
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }
            if (result)
            {
                if (PCLToolsImport.GetStatisticalOutlierFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (statisticaloutlier_filtering_info)Marshal.PtrToStructure(ptrInfo, typeof(statisticaloutlier_filtering_info));
                }
                else
                {
                    result = false;
                }
            }

            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// Skips allocation for an empty info and then calls the native setter with IntPtr.Zero;
        /// otherwise the struct is copied into its own block before the call.
        /// </summary>
        public static bool SetStatisticalOutlierFilteringInfo(statisticaloutlier_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (!info.IsEmpty())
            {
                if (result)
                {
                    try
                    {
                        ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(statisticaloutlier_filtering_info)));
                        result = true;
                        Marshal.StructureToPtr(info, ptrInfo, true);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                    }
                }
            }
            if (result)
            {
                result = PCLToolsImport.SetStatisticalOutlierFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }
            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// File-based statistical outlier run using the same count-then-fill sequence; a missing
        /// file or zero remaining points yields false with an empty outdata.
        /// </summary>
        public static bool StatisticalOutlierFiltering(string filename, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (File.Exists(filename))
            {
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;
                if (result)
                {
                    // First pass with no buffer: only the number of remaining points is taken from
                    // it.
                    result = PCLToolsImport.StatisticalOutlierFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        // The buffer holds exactly outCount point_info records.
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // Second pass fills the buffer and may update outCount, which then drives the
                    // copy.
                    result = PCLToolsImport.StatisticalOutlierFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        // Record i lives at offset i * sizeOfPointInfo.
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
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
        /// List-based statistical outlier run; no points in means true with nothing out, zero
        /// points remaining means false.
        /// </summary>
        public static bool StatisticalOutlierFiltering(List<point_info> indata, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (indata.Count > 0)
            {
                IntPtr ptrIndata = IntPtr.Zero;
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;

                if (result)
                {
                    // Each input point is marshalled into its slot so the native side sees one
                    // contiguous array of indata.Count records.
                    ptrIndata = Marshal.AllocHGlobal(sizeOfPointInfo * indata.Count);
                    for (int i = 0, count = indata.Count; i < count; i++)
                    {
                        Marshal.StructureToPtr(indata[i], ptrIndata + i * sizeOfPointInfo, true);
                    }
                }

                if (result)
                {
                    // Learns the remaining-point count before any output memory exists.
                    result = PCLToolsImport.StatisticalOutlierFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // Writes the filtered points into the buffer sized from the previous call.
                    result = PCLToolsImport.StatisticalOutlierFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
                        outdata.Add(info);
                    }
                }

                // Input and output blocks are released together after the copy; either may be zero
                // and then nothing is freed for it.
                Marshal.FreeHGlobal(ptrIndata);
                Marshal.FreeHGlobal(ptrOutdata);
            }
            return result;
        }

        /// <summary>
        /// Reads the voxel grid parameters from the native side; info is only overwritten when the
        /// call succeeds.
        /// </summary>
        public static bool GetVoxelGridFilteringInfo(ref voxelgrid_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (result)
            {
                try
                {
                    // On allocation failure the native read is skipped and false is returned.
                    ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(voxelgrid_filtering_info)));
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }
            if (result)
            {
                if (PCLToolsImport.GetVoxelGridFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (voxelgrid_filtering_info)Marshal.PtrToStructure(ptrInfo, typeof(voxelgrid_filtering_info));
                }
                else
                {
                    result = false;
                }
            }

            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// An empty info leads to a native call with IntPtr.Zero; any other info is marshalled
        /// first, and a marshalling or allocation exception turns into false.
        /// </summary>
        public static bool SetVoxelGridFilteringInfo(voxelgrid_filtering_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (!info.IsEmpty())
            {
                if (result)
                {
                    try
                    {
                        ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(voxelgrid_filtering_info)));
                        result = true;
                        Marshal.StructureToPtr(info, ptrInfo, true);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                    }
                }
            }
            if (result)
            {
                result = PCLToolsImport.SetVoxelGridFilteringInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }
            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// Runs the voxel grid filter on a file with a sizing call followed by a filling call; a
        /// missing file, a native failure or zero output points all return false.
        /// </summary>
        public static bool VoxelGridFiltering(string filename, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (File.Exists(filename))
            {
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;
                if (result)
                {
                    // Zero buffer on this call; outCount tells how many points the filter
                    // produces.
                    result = PCLToolsImport.VoxelGridFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        // outCount * sizeOfPointInfo bytes, for example 200 points of 16 bytes
                        // each take 3200 bytes.
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // The file is filtered again into the allocated buffer.
                    result = PCLToolsImport.VoxelGridFilteringV1(filename, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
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
        /// List-based voxel grid run; an empty input returns true without any native call, and an
        /// output of zero points returns false.
        /// </summary>
        public static bool VoxelGridFiltering(List<point_info> indata, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (indata.Count > 0)
            {
                IntPtr ptrIndata = IntPtr.Zero;
                IntPtr ptrOutdata = IntPtr.Zero;
                int sizeOfPointInfo = Marshal.SizeOf(typeof(point_info));
                int outCount = 0;

                if (result)
                {
                    // Contiguous copy of all input points, read by both native calls below.
                    ptrIndata = Marshal.AllocHGlobal(sizeOfPointInfo * indata.Count);
                    for (int i = 0, count = indata.Count; i < count; i++)
                    {
                        Marshal.StructureToPtr(indata[i], ptrIndata + i * sizeOfPointInfo, true);
                    }
                }

                if (result)
                {
                    // Sizing call with no output buffer yet.
                    result = PCLToolsImport.VoxelGridFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (outCount > 0)
                    {
                        ptrOutdata = Marshal.AllocHGlobal(sizeOfPointInfo * outCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // Fills the output buffer; the copy loop then reads outCount records from it.
                    result = PCLToolsImport.VoxelGridFilteringV2(ptrIndata, indata.Count, ptrOutdata, ref outCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < outCount; i++)
                    {
                        point_info info = (point_info)Marshal.PtrToStructure(ptrOutdata + i * sizeOfPointInfo, typeof(point_info));
                        outdata.Add(info);
                    }
                }

                Marshal.FreeHGlobal(ptrIndata);
                // Freed only after all points have been copied into outdata.
                Marshal.FreeHGlobal(ptrOutdata);
            }
            return result;
        }
    }
}
