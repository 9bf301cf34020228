namespace ComInterop
{
    /// <summary>
    /// Calls a method of a COM server named by its ProgID. Errors, such as a server that is not
    /// registered, go to the host, which reports them.
    /// </summary>
    static class ComInvoker
    {
        public static void InvokeComMethod(string progId, string method)
        {
            object o = Microsoft.VisualBasic.Interaction.CreateObject(progId);
            Microsoft.VisualBasic.Interaction.CallByName(o, method, Microsoft.VisualBasic.CallType.Method);
        }
    }
}
