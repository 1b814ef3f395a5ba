namespace EldaRix.Identifiers
{
    /// <summary>
    /// Defines an interface for any class to provides a transform to and from part number to alias.
    /// </summary>
    public interface IModelAliasProvider
    {
        /// <summary>
        /// Replaces a string with a model identifier with one that is aliased.
        /// </summary>
        /// <param name="input">String containing the model ID (or a signed variant)</param>
        /// <returns>A string with the aliased name instead of the model ID.</returns>
        string ReplaceStringModelWithAlias(string input);

        /// <summary>
        /// Replaces a string with an aliased greek symbol with the actual model identifier.
        /// </summary>
        /// <param name="input">String containing the aliased model ID (or a signed variant)</param>
        /// <returns>A string with has the same format as what would have been provided to <see cref="ReplaceStringModelWithAlias"/> but with the original model ID.</returns>
        string ReplaceStringAliasWithModel(string input);

        /// <summary>
        /// Replaces a file name that has a model identifier with one that is aliased.
        /// </summary>
        /// <param name="pathname">File path containing the model ID.</param>
        /// <returns>A string with the aliased name instead of the model ID.</returns>
        string ReplaceFileNameModelWithAlias(string pathname);

        /// <summary>
        /// Replaces a file name that has an aliased model identifier with the original model.
        /// </summary>
        /// <returns>A file path with that has the same format as what would have been provided to <see cref="ReplaceFileNameModelWithAlias"/> but with the original model ID.</returns>
        string ReplaceFileNameAliasWithModel(string pathname);
    }
}
