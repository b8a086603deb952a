namespace Sysatro.Edsim.ModObj
{
    // Keys of the operational mode options (TOptConstant values).
    public enum EIoMode { Rate = 0, HalfLife = 1, Abs_Rate = 1, MAT = 1 }
    public enum EMode { Relative, Absolute }
    public enum ECompTPK { Rate, HalfLife }
    public enum ECompZCK { Clearance, Volume, HalfLife }
}
