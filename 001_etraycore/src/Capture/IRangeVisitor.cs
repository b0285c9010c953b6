/*
 * Visitor contract with one visit overload for each of the four range types listed here.
 */
namespace etray_core.Capture
{
    public interface IRangeVisitor
    {
        void visit(LegacyStandardRange lsr);

        void visit(LegacyExtendedRange ler);

        void visit(MultishotRange mr);

        void visit(IceMultishotRange iceMr);
    }
}
