/*
 * Gives hover feedback on two toolbar images by swapping each one's Source between a hover image
 * and a normal image. Each pair of handlers works on one image field, with enter showing the hover
 * image and leave restoring the normal one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region ═══════════Toolbar GUI═══════════ 
                // ---- GUI Toolbar Shrink Mouse Feedback Handlers
                private void GUI_Toolbar_Shrink_MouseEnter(object sender, EventArgs e)
                {
                    // Returns without change while the image field is null, so an event that fires
                    // before it is set does nothing.
                    if (GUI_Toolbar_Shrink_icon == null) return;
                    GUI_Toolbar_Shrink_icon.Source = GUI_Shrink_icon_hover;
                }

                private void GUI_Toolbar_Shrink_MouseLeave(object sender, EventArgs e)
                {
                    if (GUI_Toolbar_Shrink_icon == null) return;
                    GUI_Toolbar_Shrink_icon.Source = GUI_Shrink_icon_normal;
                }

                // ---- GUI Toolbar AutoMode  Mouse Feedback Handlers
                private void GUI_Chart_AutoMode_MouseEnter(object sender, EventArgs e)
                {
                    if (GUI_Chart_AutoMode == null) return;
                    GUI_Chart_AutoMode.Source = GUI_AutoMode_hover;
                }

                /// <summary>
                /// Restores the normal image, undoing the enter handler's swap.
                /// </summary>
                private void GUI_Chart_AutoMode_MouseLeave(object sender, EventArgs e)
                {
                    if (GUI_Chart_AutoMode == null) return;
                    GUI_Chart_AutoMode.Source = GUI_AutoMode_normal;
                }
                #endregion ═══════════Toolbar GUI═══════════ 
    }
}
