namespace Sylavex.EngineeringService.CurveZavs
{
    /// <summary>
    /// Plain carrier with no validation: nothing here checks that levels are ordered (for example
    /// lowest below flood limit) or that each storage value matches its paired level, so callers
    /// must keep each level and its capacity consistent.
    /// </summary>
    public class SkZvDto
    {
        /// <summary>
        /// Station code identifying the gauging station these figures belong to; it may be null,
        /// since nothing here requires it.
        /// </summary>
        public string stcd { get; set; }

        /// <summary>
        /// 防洪高水位
        /// </summary>
        public double rsLevelFloodControl { get; set; }

        /// <summary>
        /// 防洪高水位 库容
        /// </summary>
        public double rsCapFloodControl { get; set; }

        /// <summary>
        /// 水位-库容
        /// 起调水位
        /// </summary>
        public double rsLevelStart { get; set; }

        /// <summary>
        /// 水位-库容
        /// 汛期限制水位
        /// </summary>
        public double rsLevelEnd { get; set; }

        /// <summary>
        /// 最高超汛限水位
        /// </summary>
        public double rsLevelStartMax { get; set; }
        /// <summary>
        /// 最高防洪水位
        /// </summary>
        public double rsLevelMax { get; set; }

        /// <summary>
        /// 最低水位
        /// </summary>
        public double rsLevelMin { get; set; }
        /// <summary>
        /// 起调水位库容
        /// </summary>
        public double rsCapStart { get; set; }

        /// <summary>
        /// 汛限水位库容
        /// </summary>
        public double rsCapEnd { get; set; }
        /// <summary>
        /// 最高超汛限水位 汛限水位库容
        /// </summary>
        public double rsCapStartMax { get; set; }
        /// <summary>
        /// 最高防洪水位库容
        /// </summary>
        public double rsCapMax { get; set; }
        /// <summary>
        /// 最低水位库容
        /// </summary>
        public double rsCapMin { get; set; }
    }
}
