/*
 * Refreshes the error sheet, then defers to the dosing update and returns its result.
 */
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim.PlugIns {
partial class MwPharm {

    private void ErrorInit() {
    }

    private bool ErrorUpdate() {
        UpdateWindow(wsError);
        return DosingUpdate();
    }
}
} // Namespace end
