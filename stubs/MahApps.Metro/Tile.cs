// Stand-in for MahApps.Metro (not served by any registry here): the tile button of the till menu,
// a plain WPF Button.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class Tile : Button
    {
    }
}
