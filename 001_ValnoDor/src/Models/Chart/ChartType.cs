
namespace ValnoDor.Models.Chart
{
    public enum ChartType
    {
        /// <summary>
        /// Unknown is 0, the default of an unset value.
        /// </summary>
        Unknown,

        Forces,
        Friction,
        Torques,
        Momentum,
        CenterOfPressure,
    }
}
