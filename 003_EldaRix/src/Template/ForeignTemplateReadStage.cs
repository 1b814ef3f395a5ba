/*
 * Reading stages of a foreign template, numbered 0 to 4 from Tokenization.
 */
namespace EldaRix.Template
{
    public enum ForeignTemplateReadStage
    {
        Tokenization,
        PreValidation,
        SchemaValidation,
        DataValidation,
        Naturalization
    }
}
