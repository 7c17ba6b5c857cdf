/*
 * Gives WPF combo boxes a Clear extension that empties their Items collection.
 */
using System.Windows.Controls;

namespace EvraLor_Helper
{
    public static class ComboBoxExtensions
    {
        /// <summary>Empties the combo box's items.</summary>
        public static void Clear(this ComboBox comboBox)
        {
            comboBox.Items.Clear();
        }
    }
}
