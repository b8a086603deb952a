/*
 * Attaches a string to each ISheet via a ConditionalWeakTable, which does not keep the sheet
 * alive; ID reads the string and SetID writes it.
 */
using SpreadsheetGear;
using System.Runtime.CompilerServices;

namespace Sysatro.Edsim.PluLib
{
    public static class SheetEx
    {
        #region Helpers

        static readonly ConditionalWeakTable<ISheet, StrObject> CWT = new ConditionalWeakTable<ISheet, StrObject>();
        class StrObject
        {
            public string Value;
        }
        #endregion Helpers
        #region b_ID
        public static string ID(this ISheet sheet)
        {
            // A sheet never passed to SetID gets a new empty holder here, so ID returns null.
            return CWT.GetOrCreateValue(sheet).Value;
        }
        public static void SetID(this ISheet sheet, string newFlags)
        {
            CWT.GetOrCreateValue(sheet).Value = newFlags;
        }
        #endregion
    }
}
