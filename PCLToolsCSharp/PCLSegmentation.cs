/*
 * Wraps the native segmentation calls of PCLToolsImport for three models: region growing, plane
 * fit and cylinder fit. Each model has a getter and a setter for its parameter struct and two
 * segment overloads, one taking a file path and one taking a point list. Parameter structs and
 * point arrays are copied into memory from Marshal.AllocHGlobal, passed as IntPtr, read back with
 * Marshal.PtrToStructure and freed before return. Every segment overload that reaches the native
 * side calls it twice: first with a zero output pointer to learn the result count, then with a
 * buffer holding that many point_info records. Native failures come back as false rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;


namespace PCLToolsCSharp
{
    //结果默认相关默认参数设置
    public static class PCLSegmentation
    {
        #region RegionGrow

        /// <summary>
        /// Allocates an unmanaged block the size of region_segmentation_info, lets the native
        /// getter fill it, then copies it into info. When the allocation throws or the native call
        /// does not return SR_SUCCESS, info keeps the caller's value and the result is false.
        /// </summary>
        public static bool GetRegionSegmentationInfo(ref PCLToolsData.region_segmentation_info info)
        {
            bool re = true;
            IntPtr pIn = IntPtr.Zero;

            if (re)
            {
                try
                {
                    pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                        typeof(PCLToolsData.region_segmentation_info)));
                    re = true;
                }
                catch
                {
                    // An allocation failure becomes a false return instead of an exception, and
                    // pIn stays IntPtr.Zero.
                    re = false;
                }

            }


            if (re)
            {
                if (PCLToolsImport.GetRegionSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (PCLToolsData.region_segmentation_info)Marshal.PtrToStructure(pIn,
                        typeof(PCLToolsData.region_segmentation_info));
                }
                else
                {
                    re = false;
                }
            }

            // FreeHGlobal does nothing for IntPtr.Zero, so this line is safe to reach on every
            // path, including a failed allocation.
            Marshal.FreeHGlobal(pIn);
            return re;
        }
        /// <summary>
        /// Copies info into an unmanaged block and hands that block to the native setter. When
        /// info.IsEmpty() is true, no block is allocated and re stays true, so the setter is still
        /// called, this time with IntPtr.Zero.
        /// </summary>
        public static bool SetRegionSegmentationInfo(PCLToolsData.region_segmentation_info info)
        {
            bool re = true;

            IntPtr pIn = IntPtr.Zero;

            if (!info.IsEmpty())
            {
                if (re)
                {
                    try
                    {
                        pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                            typeof(PCLToolsData.region_segmentation_info)));
                        re = true;
                        // StructureToPtr writes the fields in declaration order, so the struct
                        // layout is exactly what the native setter reads.
                        Marshal.StructureToPtr(info, pIn, true);
                    }
                    catch
                    {
                        re = false;
                    }

                }
            }

            if (re)
            {
                re = PCLToolsImport.SetRegionSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }


            Marshal.FreeHGlobal(pIn);
            return re;
        }

        /// <summary>
        /// Segments a point cloud file by region growing and groups the returned points by colour.
        /// The result is false when the file is missing, when either native pass fails, or when the
        /// first pass reports zero points. outdata is replaced with a new empty dictionary before
        /// any check, so on failure the caller never sees old groups.
        /// </summary>
        public static bool RegionSegment(string filename,
            ref Dictionary<uint, List<PCLToolsData.point_info>> outdata)
        {
            bool re = true;
            outdata = new Dictionary<uint, List<PCLToolsData.point_info>>();

            if (File.Exists(filename))
            {

                // pOut starts as IntPtr.Zero, so the first native pass only reports the result
                // count in sizeoutdata.
                IntPtr pOut = IntPtr.Zero;

                // Each output record is one marshaled point_info: three floats and four bytes in
                // sequential layout, 16 bytes. So 1000 points need a 16000-byte buffer.
                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int sizeoutdata = 0;

               

                if (re)
                {
                    // First pass, with no buffer yet, only to learn how many records to allocate.
                    re = PCLToolsImport.RegionSegmentV1(filename, pOut,
                        ref sizeoutdata) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if(sizeoutdata>0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    // Second pass into the allocated buffer. The loop below is bounded by the
                    // sizeoutdata that this pass leaves behind.
                    re = PCLToolsImport.RegionSegmentV1(filename, pOut,
                        ref sizeoutdata) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        // Record ik is read at pOut plus ik times the record size, so record 3 of
                        // 16-byte records starts 48 bytes in.
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));

                        // Packs the colour bytes into one key in the order a, r, g, b. On a
                        // little-endian machine a is the low byte, so r=0, g=255, b=0, a=255 gives
                        // 0x00FF00FF, which is 16711935. Points sharing all four bytes end up in
                        // the same group.
                        uint n = BitConverter.ToUInt32(
                            new byte[4] { pto.a, pto.r, pto.g, pto.b }, 0);

                        // Pure red is dropped whatever its alpha, so no red key ever appears in
                        // outdata.
                        if(pto.r == 255 && pto.g == 0 && pto.b == 0)
                        {
                            continue;//分类不明异常
                        }
                        

                        // The first point of a colour creates its list, and later points append to
                        // it, so each group keeps the native output order.
                        if (!outdata.ContainsKey(n))
                        {
                            outdata.Add(n, new List<PCLToolsData.point_info>());
                        }
                        outdata[n].Add(pto);
                    }
                }
                // This line is also reached when the first pass failed or reported zero points.
                // pOut is still IntPtr.Zero then, and freeing it does nothing.
                Marshal.FreeHGlobal(pOut);
            }
            else
            {
                re = false;
            }
            return re;
        }






        /// <summary>
        /// Runs the same two-pass region segmentation and colour grouping as the file overload, but
        /// first copies the input points into an unmanaged array. An empty indata skips every
        /// native call and returns true with an empty dictionary.
        /// </summary>
        public static bool RegionSegment(List<PCLToolsData.point_info> indata,
            ref Dictionary<uint, List<PCLToolsData.point_info>> outdata)
        {
            bool re = true;
            outdata = new Dictionary<uint, List<PCLToolsData.point_info>>();

            if (indata.Count > 0)
            {
                IntPtr pIn = IntPtr.Zero;
                IntPtr pOut = IntPtr.Zero;

                int in_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
              
                int sizeoutdata = 0;

                if (re)
                {
                    // Packs the points contiguously in list order, point k0 at offset k0 times the
                    // record size. The array stays allocated through both native passes until the
                    // frees at the end.
                    pIn = Marshal.AllocHGlobal(in_Struct_Size * indata.Count);
                    re = true;

                    int k0 = 0;
                    foreach (PCLToolsData.point_info point in indata)
                    {
                        Marshal.StructureToPtr(point, pIn + k0 * in_Struct_Size, true);
                        k0++;
                    }

                }

                if (re)
                {
                    // sizeindata is a point count, not a byte count.
                    re = PCLToolsImport.RegionSegmentV2(pIn, indata.Count, pOut,
                        ref sizeoutdata) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if (sizeoutdata > 0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    // The input array is passed again unchanged, so both passes see the same
                    // points.
                    re = PCLToolsImport.RegionSegmentV2(pIn, indata.Count, pOut,
                        ref sizeoutdata) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));

                        uint n = BitConverter.ToUInt32(
                            new byte[4] { pto.a, pto.r, pto.g, pto.b }, 0);

                        if (pto.r == 255 && pto.g == 0 && pto.b == 0)
                        {
                            continue;//分类不明异常
                        }



                        if (!outdata.ContainsKey(n))
                        {
                            outdata.Add(n, new List<PCLToolsData.point_info>());
                        }
                        outdata[n].Add(pto);
                    }
                }


                // Both blocks are freed on every path inside this branch. A pOut that was never
                // allocated is IntPtr.Zero, so freeing it does nothing.
                Marshal.FreeHGlobal(pIn);
                Marshal.FreeHGlobal(pOut);
            }
            return re;
        }
        #endregion

        #region PlaneFit

        /// <summary>
        /// Same allocate, fill, copy and free sequence as the region getter, applied to
        /// plane_segmentation_info.
        /// </summary>
        public static bool GetPlaneSegmentationInfo(ref PCLToolsData.plane_segmentation_info info)
        {
            bool re = true;
            IntPtr pIn = IntPtr.Zero;

            if (re)
            {
                try
                {
                    pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                        typeof(PCLToolsData.plane_segmentation_info)));
                    re = true;
                }
                catch
                {
                    re = false;
                }

            }


            if (re)
            {
                if (PCLToolsImport.GetPlaneSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (PCLToolsData.plane_segmentation_info)Marshal.PtrToStructure(pIn,
                        typeof(PCLToolsData.plane_segmentation_info));
                }
                else
                {
                    re = false;
                }
            }

            Marshal.FreeHGlobal(pIn);
            return re;
        }

        /// <summary>
        /// Same as the region setter, applied to plane_segmentation_info. An empty info still
        /// reaches the native setter, with IntPtr.Zero.
        /// </summary>
        public static bool SetPlaneSegmentationInfo(PCLToolsData.plane_segmentation_info info)
        {
            bool re = true;

            IntPtr pIn = IntPtr.Zero;

            if (!info.IsEmpty())
            {
                if (re)
                {
                    try
                    {
                        pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                            typeof(PCLToolsData.plane_segmentation_info)));
                        re = true;
                        Marshal.StructureToPtr(info, pIn, true);
                    }
                    catch
                    {
                        re = false;
                    }

                }
            }

            if (re)
            {
                re = PCLToolsImport.SetPlaneSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }


            Marshal.FreeHGlobal(pIn);
            return re;
        }
        /// <summary>
        /// Fits a plane to the cloud in a file. outdata receives the points returned by the second
        /// pass, and a, b, c and d receive the coefficients. The coefficients are passed by ref to
        /// both passes, so after a false return that follows a native call they hold whatever that
        /// call left in them. A missing file returns false with an empty outdata and leaves the
        /// coefficients untouched.
        /// </summary>
        public static bool PlaneSegment(
            string filename,
             ref List<PCLToolsData.point_info> outdata,
            ref float a,//返回平面方程系数
            ref float b,//返回平面方程系数
            ref float c,//返回平面方程系数
            ref float d//返回平面方程系数

            )
        {
            bool re = true;
            outdata = new List<PCLToolsData.point_info>();


            if (File.Exists(filename))
            {

                IntPtr pOut = IntPtr.Zero;

                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int sizeoutdata = 0;

             
                if (re)
                {
                    // First pass, only for the count. The coefficients may already be written
                    // here.
                    re = PCLToolsImport.PlaneSegmentV1(
                        filename, pOut,
                    ref sizeoutdata, ref a, ref b, ref c, ref d) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if (sizeoutdata > 0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    // Second pass fills the buffer and writes the coefficients that the caller
                    // finally sees.
                    re = PCLToolsImport.PlaneSegmentV1(
                        filename, pOut,
                    ref sizeoutdata, ref a, ref b, ref c, ref d) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    // Unlike region segmentation, this keeps every returned point in native order,
                    // with no colour filtering or grouping.
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));


                        outdata.Add(pto);
                    }
                }
                Marshal.FreeHGlobal(pOut);
            }
            else
            {
                re = false;
            }
            return re;
        }


        /// <summary>
        /// List input version of the plane fit. outdata is replaced only when indata is non-empty,
        /// so an empty list returns true and leaves outdata and the coefficients exactly as the
        /// caller passed them.
        /// </summary>
        public static bool PlaneSegment(List<PCLToolsData.point_info> indata,
             ref List<PCLToolsData.point_info> outdata,
            ref float a,
            ref float b,
            ref float c,
            ref float d
            )
        {
            bool re = true;


            if (indata.Count > 0)
            {
                outdata = new List<PCLToolsData.point_info>();

                IntPtr pIn = IntPtr.Zero;
                IntPtr pOut = IntPtr.Zero;

                int in_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));

                int sizeoutdata = 0;

                if (re)
                {
                    // Packs the input contiguously in list order, as the region list overload
                    // does.
                    pIn = Marshal.AllocHGlobal(in_Struct_Size * indata.Count);
                    re = true;

                    int k0 = 0;
                    foreach (PCLToolsData.point_info point in indata)
                    {
                        Marshal.StructureToPtr(point, pIn + k0 * in_Struct_Size, true);
                        k0++;
                    }

                }

                if (re)
                {
                    // First pass, with pOut still zero, only to obtain sizeoutdata.
                    re = PCLToolsImport.PlaneSegmentV2(
                        pIn, indata.Count, pOut,
                        ref sizeoutdata, ref a, ref b, ref c, ref d) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if (sizeoutdata > 0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    re = PCLToolsImport.PlaneSegmentV2(
                        pIn, indata.Count, pOut,
                        ref sizeoutdata, ref a, ref b, ref c, ref d) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));



                        outdata.Add(pto);
                    }
                }


                // Frees both blocks. A pOut that was never allocated is IntPtr.Zero and costs
                // nothing to free.
                Marshal.FreeHGlobal(pIn);
                Marshal.FreeHGlobal(pOut);
            }
            return re;
        }
        #endregion
        #region CylinderFit
        /// <summary>
        /// Same pattern as the other getters, applied to cylinder_segmentation_info.
        /// </summary>
        public static bool GetCylinderSegmentationInfo(ref PCLToolsData.cylinder_segmentation_info info)
        {
            bool re = true;
            IntPtr pIn = IntPtr.Zero;

            if (re)
            {
                try
                {
                    pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                        typeof(PCLToolsData.cylinder_segmentation_info)));
                    re = true;
                }
                catch
                {
                    re = false;
                }

            }


            if (re)
            {
                if (PCLToolsImport.GetCylinderSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS)
                {
                    info = (PCLToolsData.cylinder_segmentation_info)Marshal.PtrToStructure(pIn,
                        typeof(PCLToolsData.cylinder_segmentation_info));
                }
                else
                {
                    re = false;
                }
            }

            Marshal.FreeHGlobal(pIn);
            return re;
        }

        /// <summary>
        /// Same as the other setters. An empty cylinder_segmentation_info sends IntPtr.Zero to the
        /// native setter.
        /// </summary>
        public static bool SetCylinderSegmentationInfo(PCLToolsData.cylinder_segmentation_info info)
        {
            bool re = true;

            IntPtr pIn = IntPtr.Zero;

            if (!info.IsEmpty())
            {
                if (re)
                {
                    try
                    {
                        pIn = Marshal.AllocHGlobal(Marshal.SizeOf(
                            typeof(PCLToolsData.cylinder_segmentation_info)));
                        re = true;
                        Marshal.StructureToPtr(info, pIn, true);
                    }
                    catch
                    {
                        re = false;
                    }

                }
            }

            if (re)
            {
                re = PCLToolsImport.SetCylinderSegmentationInfo(pIn) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
            }


            Marshal.FreeHGlobal(pIn);
            return re;
        }
        /// <summary>
        /// Fits a cylinder to the cloud in a file and returns the points together with an axis
        /// point, an axis direction and a radius. All seven floats are ref in both passes, so the
        /// values from the second pass are the ones the caller gets on success.
        /// </summary>
        public static bool CylinderSegment(
            string filename,
             ref List<PCLToolsData.point_info> outdata,
            ref float axis_x,//返回圆柱的轴中心点x坐标
            ref float axis_y,//返回圆柱的轴中心点y坐标
            ref float axis_z,//返回圆柱的轴中心点z坐标

            ref float axis_dx,//返回圆柱outside的方向x
            ref float axis_dy,//返回圆柱outside的方向y
            ref float axis_dz,//返回圆柱outside的方向z

            ref float radius//返回圆柱的半径

            )
        {
            bool re = true;
            outdata = new List<PCLToolsData.point_info>();


            if (File.Exists(filename))
            {

                IntPtr pOut = IntPtr.Zero;

                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int sizeoutdata = 0;


                if (re)
                {
                    // First pass, only to learn the result count. The seven outputs may already be
                    // written.
                    re = PCLToolsImport.CylinderSegmentV1(
                        filename, pOut,
                    ref sizeoutdata, ref axis_x, ref axis_y,
                    ref axis_z, ref axis_dx, ref axis_dy, ref axis_dz, ref radius
                        ) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if (sizeoutdata > 0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    re = PCLToolsImport.CylinderSegmentV1(
                        filename, pOut,
                    ref sizeoutdata, ref axis_x, ref axis_y,
                    ref axis_z, ref axis_dx, ref axis_dy, ref axis_dz, ref radius
                        ) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    // Every returned point is kept, in native order, as in the plane fit.
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));


                        outdata.Add(pto);
                    }
                }
                Marshal.FreeHGlobal(pOut);
            }
            else
            {
                re = false;
            }
            return re;
        }


        /// <summary>
        /// List input version of the cylinder fit. An empty indata returns true without native
        /// calls and leaves outdata and all seven outputs as passed in.
        /// </summary>
        public static bool CylinderSegment(List<PCLToolsData.point_info> indata,
             ref List<PCLToolsData.point_info> outdata,
            ref float axis_x,//返回圆柱的轴中心点x坐标
            ref float axis_y,//返回圆柱的轴中心点y坐标
            ref float axis_z,//返回圆柱的轴中心点z坐标

            ref float axis_dx,//返回圆柱outside的方向x
            ref float axis_dy,//返回圆柱outside的方向y
            ref float axis_dz,//返回圆柱outside的方向z

            ref float radius//返回圆柱的半径

            )
        {
            bool re = true;


            if (indata.Count > 0)
            {
                outdata = new List<PCLToolsData.point_info>();

                IntPtr pIn = IntPtr.Zero;
                IntPtr pOut = IntPtr.Zero;

                int in_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));
                int out_Struct_Size = Marshal.SizeOf(typeof(PCLToolsData.point_info));

                int sizeoutdata = 0;

                if (re)
                {
                    // Packs the input points contiguously, point k0 at offset k0 times the record
                    // size.
                    pIn = Marshal.AllocHGlobal(in_Struct_Size * indata.Count);
                    re = true;

                    int k0 = 0;
                    foreach (PCLToolsData.point_info point in indata)
                    {
                        Marshal.StructureToPtr(point, pIn + k0 * in_Struct_Size, true);
                        k0++;
                    }

                }

                if (re)
                {
                    re = PCLToolsImport.CylinderSegmentV2(
                        pIn, indata.Count, pOut,
                        ref sizeoutdata, ref axis_x, ref axis_y,
                    ref axis_z, ref axis_dx, ref axis_dy, ref axis_dz, ref radius
                        ) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }

                if (re)
                {
                    if (sizeoutdata > 0)
                    {
                        pOut = Marshal.AllocHGlobal(out_Struct_Size * sizeoutdata);
                        re = true;
                    }
                    else
                    {
                        re = false;//输入点云范围不含车体 
                    }

                }
                //执行接近算法
                if (re)
                {
                    // Second pass writes the buffer and the final axis point, direction and
                    // radius.
                    re = PCLToolsImport.CylinderSegmentV2(
                        pIn, indata.Count, pOut,
                        ref sizeoutdata, ref axis_x, ref axis_y,
                    ref axis_z, ref axis_dx, ref axis_dy, ref axis_dz, ref radius
                        ) == PCLToolsImport.pcl_result_enum.SR_SUCCESS;
                }


                if (re)
                {
                    for (int ik = 0; ik < sizeoutdata; ik++)
                    {
                        PCLToolsData.point_info pto = (PCLToolsData.point_info)Marshal.PtrToStructure(
                            pOut + ik * out_Struct_Size, typeof(PCLToolsData.point_info));



                        outdata.Add(pto);
                    }
                }


                // Frees both blocks. A pOut that was never allocated is IntPtr.Zero, so freeing it
                // does nothing.
                Marshal.FreeHGlobal(pIn);
                Marshal.FreeHGlobal(pOut);
            }
            return re;
        }
        #endregion
    }
}
