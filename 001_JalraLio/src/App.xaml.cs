using System.Windows;

namespace JalraLio
{
    public partial class App : Application
    {
    }
}
