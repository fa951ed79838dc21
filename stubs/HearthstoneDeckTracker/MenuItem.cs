// Stand-in for WPF's MenuItem, which Mono does not have; the plug-in only returns null for it.
namespace System.Windows.Controls
{
    public class MenuItem
    {
    }
}
