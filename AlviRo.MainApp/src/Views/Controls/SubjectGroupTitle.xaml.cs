/*
 * Header control with no logic of its own; its constructor only loads its markup.
 */
using System.Windows.Controls;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class SubjectGroupTitle : UserControl
    {
        public SubjectGroupTitle()
        {
            InitializeComponent();
        }
    }
}
