namespace etray_core
{
    /// <summary>
    /// Multishot event args that pass themselves to the matching visitor overload.
    /// </summary>
    public interface IMSEventArgsSubject
    {
        void acceptMSEventArgsVisitor(IMSEventArgsVisitor v);
    }
}
