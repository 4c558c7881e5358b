namespace UniversalTools.ChartConversionType.enity
{
    /// <summary>
    /// Row item for the grid. Note has no grid column.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string Numbering { get; set; }

        /// <summary>
        /// 尺寸
        /// </summary>
        public string Size { get; set; }


        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }

    }

    /// <summary>
    /// 表里的框
    /// </summary>
    public class TableInfo
    {
        /// <summary>
        /// 表里  梁编号
        /// </summary>
        public string BeamNum { get; set; }
        /// <summary>
        /// 表里 尺寸
        /// </summary>
        public string BeamSize { get; set; }
 
        /// <summary>
        /// 表里 型号
        /// </summary>
        public string BeamModel { get; set; }
 
    }
}
