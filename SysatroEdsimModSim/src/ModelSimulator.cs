namespace Sysatro.Edsim.ModSim
{
    /// <summary>
    /// Names the simulator gives its own symbols.
    /// </summary>
    public static class ModelSimulator
    {
        /// <summary>Name of the simulation time variable (TSystem.Tsim).</summary>
        public const string SimTimeVariable = "Tsim";
    }
}
