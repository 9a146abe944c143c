using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// One check of the factory button test: a caption and a CheckBox tagged with the event the unit sends
    /// </summary>
    public partial class testButtonLabel : UserControl
    {
        public testButtonLabel(string text, string eventName)
        {
            InitializeComponent();
            caption.Content = text;
            eventCheck.Tag = eventName;
        }
    }
}
