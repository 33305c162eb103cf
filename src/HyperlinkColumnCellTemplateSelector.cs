/*
 * Holds a template for the new item row and one for other cells, without overriding
 * SelectTemplate.
 */
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Grid;

namespace Galvalia
{
	public class HyperlinkColumnCellTemplateSelector : DataTemplateSelector
	{
		public DataTemplate NewItemRowTemplate { get; set; }
		public DataTemplate CellTemplate { get; set; }
	}
}
