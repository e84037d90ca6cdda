using System.Windows.Controls;

namespace JalraLio.Assets
{
    /// <summary>
    /// A small busy indicator.
    /// </summary>
    public class Spinner : ProgressBar
    {
        public Spinner()
        {
            IsIndeterminate = true;
            Width = 60;
            Height = 6;
        }
    }
}
