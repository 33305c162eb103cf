using System.Windows.Controls;

namespace Galvalia
{
    /// <summary>
    /// Progress indicator of the login and mail screens (local:CircularProgressBar in their XAML);
    /// the code sets Value and Maximum as the work advances.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
    }
}
