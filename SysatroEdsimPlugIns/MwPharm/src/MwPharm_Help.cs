/*
 * Refreshes the help sheet window; its init step does nothing.
 */
using System;

using SpreadsheetGear;

namespace Sysatro.Edsim.PlugIns {
partial class MwPharm {

    private void HelpInit() {
    }

    private Boolean HelpUpdate() {
        UpdateWindow(wsHelp);
        return true;
    }
}
} // Namespace end
