using System;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Raw readouts go in through Add, and the processed result comes out only through Take. Take's
    /// defaults describe one plate geometry, so callers with other spacing must pass their own
    /// values.
    /// </summary>
    public interface IBufferable<T>
    {
        /// <summary>
        ///     Capacity of Buffer. It determines across how many sets of data will be the readout averaged.
        /// </summary>
        int Capacity { get; }

        /// <summary>
        ///     Adds new readout across platform to FiFo Array.
        /// </summary>
        /// <param name="entity">Object to be added to Array - e.g. new <see cref="ReadoutsEntity" /></param>
        void Add(T entity);

        /// <summary>
        ///     Returns calculated/manipulated calculated <see cref="ReadoutsEntity" /> ready to be used.
        /// </summary>
        /// <param name="numberOfSamples">Sample Frequency</param>
        /// <param name="sensorSpacingX">Spacing of Sensors in X Axis in MM</param>
        /// <param name="sensorSpacingY">Spacing of Sensors in Y Axis in MM</param>
        /// <param name="platesDistance">Distance between Corresponding Sensors in Z Axis in MM</param>
        /// <returns></returns>
        T Take(int numberOfSamples = 800, float sensorSpacingX = 420, float sensorSpacingY = 520,
            float platesDistance = 5);
    }
}
