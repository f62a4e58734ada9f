/*
 * WPF window that shows a caller-supplied title and details text, both set through Initialise
 * after construction.
 */
using System.Windows;

namespace HDRLightStudio5Connection3dsMax
{
    public partial class UnsupportedFeaturesDetailsDlg : Window
    {
        public UnsupportedFeaturesDetailsDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call only after the constructor, because txtDetails is assigned by InitializeComponent.
        /// </summary>
        public void Initialise(string strTitle, string strDetails)
        {
            Title = strTitle;
            txtDetails.Text = strDetails;
        }
    }
}
