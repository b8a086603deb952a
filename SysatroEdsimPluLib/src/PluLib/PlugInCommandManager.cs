using SpreadsheetGear.Commands;

namespace Sysatro.Edsim.PluLib
{
  /// <summary>
  /// Special edition of the SpreadsheetGear Command manages that paste special with Formula only
  /// i.e. formatting is not changed
  /// </summary>
  public class PlugInCommandManager : CommandManager
  {
    internal PlugInCommandManager(SpreadsheetGear.IWorkbookSet workbookSet) : base(workbookSet) { }

    /// <summary>
    /// Replaces the default paste so every paste through this manager writes formulas and values
    /// only, leaving the target cells' formatting as it was.
    /// </summary>
    public override Command CreateCommandPaste(SpreadsheetGear.IRange range)
    {
      return new CommandRange.PasteSpecial(range, SpreadsheetGear.PasteType.Formulas, SpreadsheetGear.PasteOperation.None, false, false);
    }
  }
}
