/*
 * Declares three event delegate types, each taking a sender and its own event-argument type.
 */
namespace Galvalia
{
    public delegate void CodeEvaluationEventHandler(object sender, CodeEvaluationEventArgs e);

    public delegate void OnAfterCompileEventHandler(object sender, OnAfterCompileEventArgs e);

    public delegate void PivotValueEditedEvent2(object sender, PivotValueEditedArgs2 e);
}
