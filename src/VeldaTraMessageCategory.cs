/*
 * Provides one shared message category, created on first use, whose display text is always
 * "VeldaTra" and which supplies no icon.
 */
namespace VeldaTra
{
    [_3S.CoDeSys.Core.Components.TypeGuidAttribute("{3EEF4270-5AEF-4ED8-8FEB-A9A0411BFCF5}")]
    public class VeldaTraMessageCategory : _3S.CoDeSys.Core.Messages.IMessageCategory
    {
        private static VeldaTraMessageCategory s_instance;
        public static VeldaTraMessageCategory Instance
        {
            get
            {
                // Created on the first read of Instance; every later read returns that same
                // object.
                if (s_instance == null)
                    s_instance = new VeldaTraMessageCategory();
                return s_instance;
            }
        }

        #region IMessageCategory Members

        public string Text
        {
            get { return "VeldaTra"; }
        }

        public System.Drawing.Icon Icon
        {
            // Null means this category has no icon of its own.
            get { return null; }
        }

        #endregion
    }
}
