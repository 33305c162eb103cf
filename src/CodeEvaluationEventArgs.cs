using System;

namespace Galvalia
{
    /// <summary>
    /// Event data of the code-evaluation handler (CodeEvaluationEventHandler).
    /// </summary>
    public class CodeEvaluationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Event data of the after-compile handler (OnAfterCompileEventHandler).
    /// </summary>
    public class OnAfterCompileEventArgs : EventArgs
    {
    }
}
