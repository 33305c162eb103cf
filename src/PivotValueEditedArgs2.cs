using System;
using Syncfusion.PivotAnalysis.Base;

namespace Galvalia
{
    /// <summary>
    /// One edit of a pivot value cell, as PivotEditingManager2 raises it and keeps it for undo and
    /// redo: the cell's pivot row and column, its value before and after, and its pivot cell. A
    /// handler that sets Handled stops the value from being written back.
    /// </summary>
    public class PivotValueEditedArgs2 : EventArgs
    {
        public bool Handled { get; set; }
        public int PivotRowIndex { get; set; }
        public int PivotColumnIndex { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public PivotCellInfo PivotCellInfo { get; set; }
    }
}
