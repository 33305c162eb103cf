// Stand-in for DevExpress Data (not served by any registry here): the enums and event arguments of the data layer
// that the program and the grid stand-in use; no data engine.
using System;
using System.Collections.Generic;

namespace DevExpress.Data
{
    public enum CustomSummaryProcess { Start, Calculate, Finalize }

    /// <summary>Arguments of a custom summary: the grid calls Start, Calculate for each row, then Finalize.</summary>
    public class CustomSummaryEventArgs : EventArgs
    {
        public CustomSummaryEventArgs() { }
        public CustomSummaryEventArgs(int rowHandle, object row, object fieldValue, CustomSummaryProcess summaryProcess, object item)
        {
            RowHandle = rowHandle;
            Row = row;
            FieldValue = fieldValue;
            SummaryProcess = summaryProcess;
            Item = item;
        }
        public int RowHandle { get; set; }
        public object Row { get; set; }
        public object FieldValue { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public object Item { get; set; }
        public object TotalValue { get; set; }
        public bool TotalValueReady { get; set; }
        public object GetValue(string fieldName) => Row == null ? null : System.ComponentModel.TypeDescriptor.GetProperties(Row).Find(fieldName, true)?.GetValue(Row);
    }

    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);
}
