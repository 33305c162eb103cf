/*
 * Turns a DevExpress tab selection-change event into the newly selected tab index, for passing to
 * a command.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;

namespace Galvalia
{
    public class TabControlSelectionChangedEventArgsConverter : EventArgsConverterBase<TabControlSelectionChangedEventArgs>
    {
        protected override object Convert(object sender, TabControlSelectionChangedEventArgs args)
        {
            return args.NewSelectedIndex;
        }
    }
}
