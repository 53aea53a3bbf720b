/*
 * Saves per-object column widths in the plugin option storage and reads them back.
 * SaveColumnWidths writes them as one comma-separated string under a subkey named by the object's
 * GUID, and ReadColumnWidths parses that string.
 */
using System;
using _3S.CoDeSys.Core.Options;

namespace VeldaTra.GDS_Object
{
    public static class OptionsHelper
    {
        private static readonly string SUB_KEY = "{3F8EA9D6-D213-436B-A671-3AA67F3A0519}";
        private static readonly string COLUMN_WIDTHS = "ColumnWidths";

        private static IOptionKey OptionKey
        {
            get
            {
                return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Plugin).CreateSubKey(SUB_KEY);
            }
        }

        public static void SaveColumnWidths(Guid objectGuid, int[] columnWidths)
        {
            // For example, [120, 80, 45] is stored as "120,80,45".
            string stValue = string.Join<int>(",", columnWidths);
            OptionKey.CreateSubKey(objectGuid.ToString())[COLUMN_WIDTHS] = stValue;
        }

        public static int[] ReadColumnWidths(Guid objectGuid)
        {
            var values = new int[0];
            if (OptionKey.HasSubKey(objectGuid.ToString()))
            {
                IOptionKey key = OptionKey.OpenSubKey(objectGuid.ToString());
                if (key.HasValue(COLUMN_WIDTHS, typeof(string)))
                {
                    int nValue;
                    // Empty pieces are dropped and pieces that do not parse become -1, so "120,,x"
                    // yields [120, -1]. With no subkey or no string value, the result is an empty
                    // array.
                    values = Array.ConvertAll(((string)key[COLUMN_WIDTHS]).Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries), s => (int.TryParse(s, out nValue) ? nValue : -1));
                }
            }
            return values;
        }
    }
}
