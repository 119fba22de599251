using Microsoft.Phone.Controls;

namespace Clearer
{
    /// <summary>
    /// Shown on the first start and by the help button. Back returns to MainPage, whose next
    /// Loaded loads the lists.
    /// </summary>
    public partial class Tutorial : PhoneApplicationPage
    {
        public Tutorial()
        {
            InitializeComponent();
        }
    }
}
