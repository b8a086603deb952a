namespace Sysatro.Edsim.OutXls
{
    /// <summary>
    /// This delegate is used to point to the function that will be called when the excel
    /// application has been fully loaded and is ready to be initiated.
    /// </summary>
    public delegate void ExcelLoadNotifier();
}
