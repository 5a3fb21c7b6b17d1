namespace Dalrolor.Core {
    /// <summary>
    /// Marks how a canonical string may be used: logic-only, displayable, or hash-only.
    /// </summary>
    public enum CanonicalStringType {
        /// <summary>
        /// Basic strings with no formatting that can only be used for game logic.
        /// (name it a bad name to make sure this can be noticed).
        /// </summary>
        None,

        /// <summary>
        /// Strings that have markup and formatting and can be displayed to the user.
        /// </summary>
        Display,

        /// <summary>
        /// Strings that are faster to compare but contain no original text.
        /// </summary>
        Hash
    }
}
