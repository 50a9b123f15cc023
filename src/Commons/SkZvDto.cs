namespace Sylavex.EngineeringService.Commons
{
    /// <summary>
    /// Plain data holder with no checks: each level field is expected to pair with the capacity
    /// field of the same suffix (Start, End, StartMax, Max, Min), and nothing here enforces that
    /// pairing or any ordering between levels.
    /// </summary>
    public class SkZvDto
    {
        /// <summary>
        /// 监测站ID
        /// </summary>
        public string stcd { get; set; }
        /// <summary>
        /// 运用水位下限
        /// </summary>
        public double rsLevelFloodControl { get; set; }
        /// <summary>
        /// 运用库容下限
        /// </summary>
        public double rsCapFloodControl { get; set; }
        /// <summary>
        /// 汛前汛限水位
        /// </summary>
        public double rsLevelStart { get; set; }
        /// <summary>
        /// 后汛限水位
        /// </summary>
        public double rsLevelEnd { get; set; }
        /// <summary>
        /// 汛末蓄水最高水位
        /// </summary>
        public double rsLevelStartMax { get; set; }
        /// <summary>
        /// 防洪高水位
        /// </summary>
        public double rsLevelMax { get; set; }
        /// <summary>
        /// 正常高水位
        /// </summary>
        public double rsLevelMin { get; set; }
        /// <summary>
        /// 汛前汛限水位对应库容
        /// </summary>
        public double rsCapStart { get; set; }
        /// <summary>
        /// 后汛限水位对应库容
        /// </summary>
        public double rsCapEnd { get; set; }
        /// <summary>
        /// 汛末蓄水最高水位对应库容
        /// </summary>
        public double rsCapStartMax { get; set; }
        /// <summary>
        /// 防洪高水位对应库容
        /// </summary>
        public double rsCapMax { get; set; }
        /// <summary>
        /// 正常高水位对应库容
        /// </summary>
        public double rsCapMin { get; set; }
    }
}
