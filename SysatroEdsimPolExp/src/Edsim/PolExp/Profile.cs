/*
 * Declares Profile, a mutable holder of public double fields, and three int-backed enums; the
 * constructor sets only Tdal and Ttop, so all other fields start at zero.
 */
namespace Sysatro.Edsim.PolExp
{
  public class Profile
  {
    public double Tmax;
    public double Tmin;
    public double Ttop;
    public double Tdal;

    public double Cmax;
    public double Cmin;
    public double Ctop;
    public double Cdal;
    public double Cdap;
    public double Cave;
    public double pSS;
    public Profile(double ttrough=0.000, double tpeak=0.500) { Tdal=ttrough; Ttop=tpeak; }
  }

  public enum ELTarget : int { AUTO=0x000,MAX=0x001,MIN=0x002,OPTIMAL=0x003 }
  public enum EMTarget : int { MIN_MAX=0x000,AVE_AUTO=0x001,AVE_MIN=0x002,AVE_MAX=0x003,AVE_INT=0x004,AVE=0x005 }
  /// <summary>
  /// IFS is -0x002, the negation of IF's value.
  /// </summary>
  public enum ERoa : int { IN=0x001,IF=0x002,EV=0x003,IFS=-0x002 }
}
