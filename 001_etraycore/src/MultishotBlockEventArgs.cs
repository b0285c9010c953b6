/*
 * Event data carrying one multishot block that sends itself to the visitor's overload for its own
 * type. The dispatch method is virtual, so a subclass can override it to reach a different
 * overload.
 */
namespace etray_core {
    public class MultishotBlockEventArgs : System.EventArgs, IMSEventArgsSubject {

        protected MultishotBlock _msBlock;

        public MultishotBlockEventArgs(MultishotBlock msBlock) {
            _msBlock = msBlock;
        }

        public MultishotBlock MultishotBlock {
            get { return _msBlock;  }
        }

        // IMSEventArgsSubject implementation
        public virtual void acceptMSEventArgsVisitor(IMSEventArgsVisitor v) {
            v.visit(this);
        }
    }
}
