/*
 * Carries a single static "after export" notification with a boolean payload. Any code can
 * subscribe to AfterExportButton. Calling RaiseAfterExportButton passes the flag to all current
 * handlers, and they read it back through GetInfo.
 */
using System;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// Eventhandling in general
    /// </summary>
    public class GDSListEventManager
    {
        public delegate void AfterExportButtonClick(object source, AfterExportButtonClickEvents e);
        /// <summary>
        /// Static, so a subscription lasts until it is removed explicitly.
        /// </summary>
        public static event AfterExportButtonClick AfterExportButton;

        public static void RaiseAfterExportButton(bool bTrigger)
        {
            // Does nothing when there are no handlers. The sender is always null.
            AfterExportButton?.Invoke(null, new AfterExportButtonClickEvents(bTrigger));
        }

        public class AfterExportButtonClickEvents : EventArgs
        {
            private readonly bool _bTrigger;

            public AfterExportButtonClickEvents(bool bTrigger)
            {
                _bTrigger = bTrigger;
            }

            public bool GetInfo()
            {
                return _bTrigger;
            }
        }
    }
}
