/*
 * Opens the utilities window at a chosen tab. The constructor stores the tab, and AwakeFromNib
 * selects it once the tab view exists.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMARCUtilitiesController")]
    public class frmMARCUtilitiesController : NSWindowController
    {
        /// <summary>
        /// Member order is the tab index: character_conversion is 0 and batch is 4.
        /// </summary>
        public enum tabpages
        {
            character_conversion,
            tabbed,
            split,
            join,
            batch
        }

        [Outlet]
        NSTabView tabUtilities { get; set; }

        private tabpages pPanel;

        public frmMARCUtilitiesController(tabpages lPanel) : base("frmMARCUtilities")
        {
            pPanel = lPanel;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // A tab view with too few tabs keeps its default selection instead of throwing.
            if (tabUtilities.Items.Length > (int)pPanel)
                tabUtilities.SelectAt((int)pPanel);
        }
    }
}
