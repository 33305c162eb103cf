using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace Galvalia.Tests;

/// <summary>Job: a screen's XAML loads. WPF throws when a {StaticResource X} or Application.Current.FindResource("X")
/// names a key neither the file nor src/App.xaml defines, or an image URI another assembly or a missing file:
/// the view is half built, its DataContext never set (Dispatching, Retours Achat, the variants grid).</summary>
public class ResourceTests
{
    [Fact]
    public void EveryResourceKeyAndImageTheViewsNameIsInTheProgram()
    {
        string src = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Here())!, "..", "..", "src"));
        var files = Directory.GetFiles(src, "*.*", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")).ToList();
        static HashSet<string> Keys(string text) => Regex.Matches(text, "x:Key=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToHashSet();
        var app = Keys(File.ReadAllText(Path.Combine(src, "App.xaml")));
        var missing = new List<string>();
        foreach (var f in files.Where(f => f.EndsWith(".xaml")))
        {
            string text = File.ReadAllText(f); var own = Keys(text);
            missing.AddRange(Regex.Matches(text, @"\{StaticResource ([\w.]+)\}").Select(m => m.Groups[1].Value)
                .Where(k => !own.Contains(k) && !app.Contains(k)).Select(k => $"{f}: {k}"));
            foreach (Match m in Regex.Matches(text, "<(?!MediaElement)[^>]*?(?:Source|Glyph)=\"(/[^\"{]+\\.(?:png|gif|ico))\""))
            {
                var uri = Regex.Match(m.Groups[1].Value, "^/(?:([^/;]+);[^\"]*component/)?(.+)$");
                if (uri.Groups[1].Success && uri.Groups[1].Value != "Galvalia" || !File.Exists(Path.Combine(src, uri.Groups[2].Value)))
                    missing.Add($"{f}: {m.Groups[1].Value}");
            }
        }
        foreach (var f in files.Where(f => f.EndsWith(".cs")))
            missing.AddRange(Regex.Matches(File.ReadAllText(f), "Current\\.FindResource\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value)
                .Where(k => !app.Contains(k)).Select(k => $"{f}: {k}"));
        Assert.Empty(missing);
    }

    static string Here([CallerFilePath] string path = "") => path;
}
