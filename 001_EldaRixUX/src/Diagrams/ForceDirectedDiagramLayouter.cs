/*
 * Subclasses the first-placement layouter; its DoFirstLayout only calls the base placement.
 */
namespace EldaRix.UX.Diagrams
{
    public class ForceDirectedDiagramLayouter : DiagramLayouter
    {
        public ForceDirectedDiagramLayouter(LayouterNode root)
            : base(root)
        {
        }

        public override void DoFirstLayout()
        {
            base.DoFirstLayout();
        }
    }
}
