/*
 * Declares the P/Invoke bindings into PCLToolsCpp.dll. Each algorithm gets a Get/Set pair that
 * takes a pointer to its parameter struct, plus V1 entry points that read a file name and V2 entry
 * points that take an in-memory point array and its count. Buffers are raw IntPtr values, so the
 * managed side owns all allocation and freeing. Every V1 and V2 binding except GetNormalsV2
 * reports its output count through ref sizeoutdata. PCLSegmentation relies on that by calling each
 * segment binding first with a zero pointer and then with a buffer of the reported size.
 */
using System;


using System.Runtime.InteropServices;




namespace PCLToolsCSharp

{
    public static class PCLToolsImport
    {
        /// <summary>
        /// The wrappers test only for SR_SUCCESS. Any other value, including codes not listed here,
        /// is treated as failure.
        /// </summary>
        public enum pcl_result_enum
        {
            SR_SUCCESS = 0,
            SR_PCL_IO_ERROR = 1

        };

        #region PCLCommon
        /// <summary>
        /// Each Get...Info binding declares Cdecl, and every other binding here uses the DllImport
        /// default, which is stdcall on x86 Windows. Each declaration has to agree with how its
        /// native export is compiled, or the stack is cleaned up wrongly on x86.
        /// </summary>
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "GetCommonInfo")]
        public static extern pcl_result_enum GetCommonInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
           EntryPoint = "SetCommonInfo")]
        public static extern pcl_result_enum SetCommonInfo(IntPtr pdata);


        /// <summary>
        /// Same count-then-buffer signature as the V1 segment calls: a file name, an output pointer
        /// and a ref count.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "LoadCloudFromPCD")]
        public static extern pcl_result_enum LoadCloudFromPCD(string filename,
            IntPtr poutdata, ref int sizeoutdata);
        #endregion
        #region RegionGrow
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "GetRegionSegmentationInfo")]
        public static extern pcl_result_enum GetRegionSegmentationInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetRegionSegmentationInfo")]
        public static extern pcl_result_enum SetRegionSegmentationInfo(IntPtr pdata);

        /// <summary>
        /// filename is marshaled as an ANSI character pointer, the DllImport default.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "RegionSegmentV1")]
        public static extern pcl_result_enum RegionSegmentV1(string filename,
                    IntPtr poutdata, ref int sizeoutdata);

        /// <summary>
        /// pindata points to sizeindata contiguous records, and the output follows the same
        /// count-then-buffer protocol as V1.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
           EntryPoint = "RegionSegmentV2")]
        public static extern pcl_result_enum RegionSegmentV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata, ref int sizeoutdata);

        #endregion

        #region PlaneFit
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "GetPlaneSegmentationInfo")]
        public static extern pcl_result_enum GetPlaneSegmentationInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetPlaneSegmentationInfo")]
        public static extern pcl_result_enum SetPlaneSegmentationInfo(IntPtr pdata);

        /// <summary>
        /// a, b, c and d are in/out floats, so the native side can write them on either pass.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "PlaneSegmentV1")]
        public static extern pcl_result_enum PlaneSegmentV1(string filename,
            IntPtr poutdata, ref int sizeoutdata, ref float a, ref float b, ref float c, ref float d);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "PlaneSegmentV2")]
        public static extern pcl_result_enum PlaneSegmentV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata, ref int sizeoutdata, ref float a, ref float b, ref float c, ref float d);
        #endregion

        #region CylinderFit
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "GetCylinderSegmentationInfo")]
        public static extern pcl_result_enum GetCylinderSegmentationInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetCylinderSegmentationInfo")]
        public static extern pcl_result_enum SetCylinderSegmentationInfo(IntPtr pdata);

        /// <summary>
        /// The seven trailing refs return the axis point, the axis direction and the radius.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "CylinderSegmentV1")]
        public static extern pcl_result_enum CylinderSegmentV1(string filename,
            IntPtr poutdata, ref int sizeoutdata,
            ref float axis_x, ref float axis_y, ref float axis_z,
                ref float axis_dx, ref float axis_dy, ref float axis_dz, ref float radius);

        [DllImport("PCLToolsCpp.dll",
             EntryPoint = "CylinderSegmentV2")]
        public static extern pcl_result_enum CylinderSegmentV2(IntPtr pindata, int sizeindata,
             IntPtr poutdata, ref int sizeoutdata,
            ref float axis_x, ref float axis_y, ref float axis_z,
                ref float axis_dx, ref float axis_dy, ref float axis_dz, ref float radius);
        #endregion
        #region RadiusOutlierFiltering

        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "GetRadiusOutlierFilteringInfo")]
        public static extern pcl_result_enum GetRadiusOutlierFilteringInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetRadiusOutlierFilteringInfo")]
        public static extern pcl_result_enum SetRadiusOutlierFilteringInfo(IntPtr pdata);

        /// <summary>
        /// Same shape as the region segmentation bindings: V1 reads a file, and V2 takes a point
        /// array and its count, both reporting the output count by ref.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "RadiusOutlierFilteringV1")]
        public static extern pcl_result_enum RadiusOutlierFilteringV1(string filename,
                    IntPtr poutdata, ref int sizeoutdata);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "RadiusOutlierFilteringV2")]
        public static extern pcl_result_enum RadiusOutlierFilteringV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata, ref int sizeoutdata);

        #endregion

        #region StatisticalOutlierFiltering

        /// <summary>
        /// Parameter getter for statistical outlier filtering, declared Cdecl like the other
        /// Get...Info bindings.
        /// </summary>
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "GetStatisticalOutlierFilteringInfo")]
        public static extern pcl_result_enum GetStatisticalOutlierFilteringInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetStatisticalOutlierFilteringInfo")]
        public static extern pcl_result_enum SetStatisticalOutlierFilteringInfo(IntPtr pdata);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "StatisticalOutlierFilteringV1")]
        public static extern pcl_result_enum StatisticalOutlierFilteringV1(string filename,
                    IntPtr poutdata, ref int sizeoutdata);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "StatisticalOutlierFilteringV2")]
        public static extern pcl_result_enum StatisticalOutlierFilteringV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata, ref int sizeoutdata);
        #endregion

        #region VoxelgridFiltering

        /// <summary>
        /// Parameter getter for voxel grid filtering, following the same Get/Set pattern.
        /// </summary>
        [DllImport("PCLToolsCpp.dll", CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "GetVoxelGridFilteringInfo")]
        public static extern pcl_result_enum GetVoxelGridFilteringInfo(IntPtr pdata);
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "SetVoxelGridFilteringInfo")]
        public static extern pcl_result_enum SetVoxelGridFilteringInfo(IntPtr pdata);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "VoxelGridFilteringV1")]
        public static extern pcl_result_enum VoxelGridFilteringV1(string filename,
                    IntPtr poutdata, ref int sizeoutdata);

        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "VoxelGridFilteringV2")]
        public static extern pcl_result_enum VoxelGridFilteringV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata, ref int sizeoutdata);
        #endregion



        #region Normals

        /// <summary>
        /// Unlike the Get...Info bindings, this one uses the default calling convention.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
           EntryPoint = "GetNormalsV1")]
        public static extern pcl_result_enum GetNormalsV1(string filename,
                    IntPtr poutdata, ref int sizeoutdata);

        /// <summary>
        /// No count is returned here, so the caller has to size poutdata without help from this
        /// call.
        /// </summary>
        [DllImport("PCLToolsCpp.dll",
            EntryPoint = "GetNormalsV2")]
        public static extern pcl_result_enum GetNormalsV2(IntPtr pindata, int sizeindata,
                IntPtr poutdata);


        #endregion

    }
}
