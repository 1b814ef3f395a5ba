/*
 * Read progress callback taking the stage plus current and total counts.
 */
namespace EldaRix.Template
{
    public delegate void ForeignTemplateReadProgressHandler(ForeignTemplateReadStage stage, int current, int total);
}
