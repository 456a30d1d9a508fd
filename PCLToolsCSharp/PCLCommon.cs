/*
 * Wraps native calls that read and write a shared settings struct and load a point cloud from a
 * PCD file, moving data between managed structs and unmanaged blocks from Marshal.AllocHGlobal.
 * Each method returns true only when every native call it makes reports SR_SUCCESS, and it frees
 * its unmanaged buffer before returning on its normal paths. The loader learns the point count
 * first and then asks for the data, so the two native calls must stay in that order.
 */
using static PCLToolsCSharp.PCLToolsData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PCLToolsCSharp
{
    public static class PCLCommon
    {
        /// <summary>
        /// Allocates one common_info-sized block, lets the native side fill it, then copies it back
        /// into info; info keeps its previous value when the native call does not succeed.
        /// </summary>
        public static bool GetCommonInfo(ref common_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (result)
            {
                try
                {
                    // An allocation failure is caught and becomes a false result; ptrInfo then
                    // stays IntPtr.Zero, so the free below has nothing to release.
                    ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(common_info)));
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }
            if (result)
            {
                if (PCLToolsImport.GetCommonInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (common_info)Marshal.PtrToStructure(ptrInfo, typeof(common_info));
                }
                else
                {
                    result = false;
                }
            }

            // Runs on success and failure alike; freeing IntPtr.Zero does nothing.
            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// Copies info into unmanaged memory and passes the pointer to the native setter. When
        /// info.IsEmpty() is true nothing is allocated, result stays true, and the native setter is
        /// called with IntPtr.Zero.
        /// </summary>
        public static bool SetCommonInfo(common_info info)
        {
            bool result = true;
            IntPtr ptrInfo = IntPtr.Zero;
            if (!info.IsEmpty())
            {
                if (result)
                {
                    try
                    {
                        ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(common_info)));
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
                result = PCLToolsImport.SetCommonInfo(ptrInfo) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }
            Marshal.FreeHGlobal(ptrInfo);

            return result;
        }

        /// <summary>
        /// The first call passes a zero buffer and uses only the returned count, then the buffer is
        /// allocated, then a second call with the same file name fills it. A missing file, a failed
        /// call or a count of zero returns false with outdata empty.
        /// </summary>
        public static bool LoadCloudFromPCD(string filename, ref List<point_info> outdata)
        {
            bool result = true;
            outdata = new List<point_info>();
            if (File.Exists(filename))
            {
                IntPtr ptrCloudInfo = IntPtr.Zero;
                int sizeOfCloudInfo = Marshal.SizeOf(typeof(point_info));
                int cloudInfoCount = 0;
                if (result)
                {
                    result = PCLToolsImport.LoadCloudFromPCD(filename, ptrCloudInfo, ref cloudInfoCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (result)
                {
                    if (cloudInfoCount > 0)
                    {
                        // Size is sizeOfCloudInfo * cloudInfoCount; if point_info marshals to 16
                        // bytes, 1000 points need 16000 bytes.
                        ptrCloudInfo = Marshal.AllocHGlobal(sizeOfCloudInfo * cloudInfoCount);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    result = PCLToolsImport.LoadCloudFromPCD(filename, ptrCloudInfo, ref cloudInfoCount) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }
                if (result)
                {
                    for (int i = 0; i < cloudInfoCount; i++)
                    {
                        // Element i starts i * sizeOfCloudInfo bytes past the base, so with
                        // 16-byte elements point 2 is read at offset 32; the count from the second
                        // call must not exceed the one used to size the buffer.
                        point_info info = (point_info)Marshal.PtrToStructure(ptrCloudInfo + i * sizeOfCloudInfo, typeof(point_info));
                        outdata.Add(info);
                    }
                }

                Marshal.FreeHGlobal(ptrCloudInfo);
            }
            else
            {
                result = false;
            }

            return result;
        }
    }
}
