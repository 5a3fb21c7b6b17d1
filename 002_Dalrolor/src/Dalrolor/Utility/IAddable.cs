namespace Dalrolor.Utility
{
    /// <summary>
    /// Defines a structure that can be lerped together.
    /// </summary>
    public interface IAddable<T> where T : struct
    {
        /// <summary>
        /// Blends this value toward other by the given float.
        /// </summary>
        T   Lerp(T other, float value);

        float GetBestRepresentation();
    }
}
