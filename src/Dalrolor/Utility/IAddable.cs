namespace Dalrolor.Utility {
    /// <summary>
    /// Interface for structs that can be added to each other and whose values
    /// can be transformed in many ways using scalars.
    /// </summary>
    public interface IAddable<T> where T : struct {
        /// <summary>
        /// Linearly interpolates the values in this struct with the values
        /// in another struct. Used for smoothing and blending mostly.
        /// </summary>
        /// <param name="other"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        T Lerp(T other, float value);

        /// <summary>
        /// This method can be used to transform the possibly vector consisting
        /// struct into values for generic math functions, such
        /// as calculating distances between them, in a meaningful way.
        /// </summary>
        /// <returns></returns>
        float GetBestRepresentation();
    }
}
