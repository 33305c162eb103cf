// Stand-in for MaterialDesignThemes (not served by any registry here): the one element the program's XAML
// names, ColorZone, as a plain WPF ContentControl (no colouring, no shadow).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class ColorZone : ContentControl
    {
    }
}
