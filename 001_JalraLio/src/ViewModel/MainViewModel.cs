using GalaSoft.MvvmLight;

namespace JalraLio.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept empty; it is resolved through SimpleIoc in ViewModelLocator.
        /// </summary>
        public MainViewModel()
        {
        }
    }
}
