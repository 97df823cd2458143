namespace shapes_cert_updater.My
{
    using System.Diagnostics;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    internal static class MyProject
    {
        
        private static MyComputer m_Computer;
        
        [System.Diagnostics.DebuggerHidden()]
        internal static MyComputer Computer
        {
            get
            {
                if (m_Computer == null)
                {
                    m_Computer = new MyComputer();
                }
                return m_Computer;
            }
        }
    }
}
