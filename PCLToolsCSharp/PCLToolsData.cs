/*
 * Declares the enum and structs that cross the native boundary. point_info is the per-point record
 * for every segment call, and each *_info struct holds the parameters of one algorithm. Each of
 * those structs has an IsEmpty test, which the segmentation setters check before copying the
 * struct to unmanaged memory. The field order in each struct is its marshaled layout, so
 * reordering fields changes the bytes the native code receives.
 */
using System;






namespace PCLToolsCSharp

{
    public static class PCLToolsData
    {
        /// <summary>
        /// The values are explicit because the enum is copied into native structs as an int.
        /// </summary>
        public enum pcl_featuresearchtype_enum
        {
            ST_KNEIGHBORS = 0,
            ST_RADIUS = 1
        };//声明一个枚举类型

        public struct common_info
        {
            public pcl_featuresearchtype_enum featuresearchtype;
            public int neighbors_k_search;
            public double radius_search;
            

            /// <summary>
            /// Ignores featuresearchtype. The struct counts as empty when k is 0 and the radius
            /// rounds to zero at 5 decimals, so 0.000004 counts as empty but 0.00001 does not.
            /// </summary>
            public bool IsEmpty()
            {
                return (
                   ( this.neighbors_k_search == 0 && Math.Round(radius_search, 5) == 0
                    ) ? true : false
                    );

            }
        };
        public struct point_feature_info
        {

            public float nx;
            public float ny;
            public float nz;
            public float curvature;
        };


        /// <summary>
        /// The field order x, y, z, r, g, b, a is the layout of each marshaled record. Region
        /// segmentation reads r, g, b and a to build its colour key.
        /// </summary>
        public struct point_info
        {
            public float x;
            public float y;
            public float z;
            public byte r;
            public byte g;
            public byte b;
            public byte a;
        };


    
        #region RegionGrow
        public struct region_segmentation_info
        {
            public int min_cluster_size;//聚类最小尺寸
            public int max_cluster_size;//聚类最大尺寸

            public uint neighbours_number;//区域增加搜索临近点数

            public float smoothness_threshold;//区域连续性检查阈值

            public float curvature_threshold;//区域增加曲度阈值

            /// <summary>
            /// The struct counts as empty only when all five fields are zero, with the two floats
            /// compared after rounding to 5 decimals.
            /// </summary>
            public bool IsEmpty()
            {
                return
                    (
                    this.min_cluster_size == 0 && this.max_cluster_size == 0 && this.neighbours_number == 0
                    && Math.Round(this.smoothness_threshold, 5) == 0 && Math.Round(this.curvature_threshold, 5) == 0
                        ) ? true : false;
            }
        };
        #endregion
        #region PlaneFit
        public struct plane_segmentation_info
        {
            public double distance_threshold;//距离阈值
           

            /// <summary>
            /// Compares exactly, without the rounding the other IsEmpty methods use, so any nonzero
            /// distance, however small, counts as set.
            /// </summary>
            public bool IsEmpty()
            {
                return (
                   ( this.distance_threshold == 0
                    ) ? true : false
                    );
            }
        };
        #endregion
        #region CylinderFit
        public struct cylinder_segmentation_info
        {
            public double distance_threshold;//距离阈值

            public double normal_influence_weight;//法向量影响权重0-1

            public double min_radius;//最小半径
            public double max_radius;//最大半径

            /// <summary>
            /// All four doubles must compare equal to zero. The final single &amp; gives the same
            /// result as &amp;&amp; here, since both sides are plain bools.
            /// </summary>
            public bool IsEmpty()
            {
                return (
                  (this.distance_threshold.CompareTo(0)==0 && this.normal_influence_weight.CompareTo(0) == 0 && this.min_radius.CompareTo(0) ==0 & this.max_radius.CompareTo(0) == 0
                   ) ? true : false
                   );
            }
        };

        #endregion
        #region RadiusOutlierFiltering
        public struct radiusoutlier_filtering_info
        {
            public double radius;//球半径
            public int neighbours_number;//近邻点个数

            /// <summary>
            /// Empty when the radius rounds to zero at 5 decimals and the neighbour count is 0.
            /// </summary>
            public bool IsEmpty()
            {
                return (
                   (Math.Round(this.radius, 5) == 0 && this.neighbours_number == 0
                    ) ? true : false
                    );
            }
        };
        #endregion
        #region StatisticalOutlierFiltering
        public struct statisticaloutlier_filtering_info
        {
            public int neighbours_number;//近邻点个数
            public double deviation_threshold;//偏离均值的阈值

            public bool IsEmpty()
            {
                return (
                  (this.neighbours_number == 0 && Math.Round(this.deviation_threshold, 5) == 0
                   ) ? true : false
                   );
            }
        };
        #endregion
        #region VoxelgridFiltering
        public struct voxelgrid_filtering_info
        {
            public float size_x;//体素尺寸
            public float size_y;//体素尺寸
            public float size_z;//体素尺寸
            /// <summary>
            /// Empty only when all three voxel sizes round to zero at 5 decimals. One nonzero axis
            /// is enough to count as set.
            /// </summary>
            public bool IsEmpty()
            {
                return (
                  (Math.Round(this.size_x, 5) == 0 && Math.Round(this.size_y, 5) == 0 && Math.Round(this.size_z, 5) == 0
                   ) ? true : false
                   );
            }
        };
        #endregion
    }
}
