namespace EldaRix.TextFile
{
    public enum DocumentErrorLevel
    {
        /// <summary>
        /// Declaration order runs from None up to SyntaxError, so numeric comparisons rank severity
        /// only while this order is kept.
        /// </summary>
        None, 
        Note, 
        Warning, 
        RelationalError, //Could refer to anything invalid in a set of documents.
        StructuralError,
        SyntaxError
    }
}
