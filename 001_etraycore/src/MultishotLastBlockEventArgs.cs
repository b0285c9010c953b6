/*
 * Marks a multishot block as the last one. Calling v.visit(this) here selects the visitor's
 * overload for this derived type.
 */
namespace etray_core
{
    public class MultishotLastBlockEventArgs : MultishotBlockEventArgs
    {
        public MultishotLastBlockEventArgs(MultishotBlock msBlock)
            : base(msBlock)
        {

        }

        public override void acceptMSEventArgsVisitor(IMSEventArgsVisitor v)
        {
            v.visit(this);
        }
    }
}
