/*
 * Exposes the license state as static properties, each of which fetches the license object from
 * LicenseImporter again on every access. The raw flags (licensed, restricted, expiry, hardware and
 * domain locks) are combined into MustBlock, which decides whether use is blocked. The remaining
 * properties turn the same flags into display text: a license type label, an expiry date, a
 * diagnostic dump and a short status code.
 */
using System;
using Licensing2;

namespace Sysatro.Edsim
{
  public class Protection
  {
    public static bool IsLicensed
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().KFQmB0KQkM()==irgbNjzC2g5OrkRvw4.mWPVGDOXcpZMJCVwcl.Valid;
      }
    }
    
    public static bool IsRestricted
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().nh2P5JjQrB();
      }
    }
    
    public static bool CanExpire
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().e2rJKafOQJ();
      }
    }
    
    public static bool Expired
    {
      get
      {
        // True only for a license that can expire whose day counter is past the limit: ExpDay 31
        // with ExpDays 30 is expired, while 30 with 30 is not.
        if(Protection.CanExpire)
        return Protection.ExpDay>Protection.ExpDays;else
        return false;
      }
    }
    
    public static int ExpDay
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().HjoJM0ab3R();
      }
    }
    
    public static int ExpDays
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().ExpirationDays;
      }
    }
    
    public static bool HwLocked
    {
      get
      {
        return LicenseImporter.fnRIpHmf7o().UHLJgaIvpM();
      }
    }
    
    public static bool HwMatch
    {
      get
      {
        // Compares the stored ID with one computed locally using the same arguments as HardwareId;
        // a license that is not hardware-locked always counts as a match.
        if(Protection.HwLocked)
        return LicenseImporter.fnRIpHmf7o().HardwareID==MR2Yb0YaR7wDPdkLbM.qx5HWInWnDw04kYaTk.zwhmlZtwE1(false,true,false,false,true,false);
        return true;
      }
    }
    
    public static bool DmLocked
    {
      get
      {
        // A domain lock is marked by key "D" in the license info; its value is the expected domain
        // name.
        return LicenseImporter.fnRIpHmf7o().pHcJd2GoAu().ContainsKey("D");
      }
    }
    
    public static bool DmMatch
    {
      get
      {
        if(Protection.DmLocked)
        {
          // Both sides are uppercased, so the comparison ignores case.
          string expected=Protection.Info("D").ToUpper();
          string joined=Network.GetJoinedDomain().ToUpper();
          return joined==expected;
        }
        return true;
      }
    }
    
    public static string Info(string key)
    {
      // Returns null when the key is absent; otherwise it returns the value's ToString.
      if(LicenseImporter.fnRIpHmf7o().pHcJd2GoAu().ContainsKey(key))
      return LicenseImporter.fnRIpHmf7o().pHcJd2GoAu()[key].ToString();else
      return null;
    }
    
    public static string HardwareId
    {
      get
      {
        return MR2Yb0YaR7wDPdkLbM.qx5HWInWnDw04kYaTk.zwhmlZtwE1(false,true,false,false,true,false);
      }
    }
    
    public static bool MustBlock
    {
      get
      {
        // An unlicensed state blocks only when it can expire and has expired; the hardware and
        // domain checks apply only to licensed states, with hardware checked first.
        if(!Protection.IsLicensed)
          return Protection.CanExpire&&Protection.Expired;
        if(Protection.HwLocked&&!Protection.HwMatch)
          return true;
        if(Protection.DmLocked&&!Protection.DmMatch)
          return true;
        return false;
      }
    }
    
    public static string LicType
    {
      get
      {
        string result;
        // Example: unlicensed, restricted, not hardware-locked, can expire, ExpDays 90 gives
        // "License Error"; with ExpDays 180 or more it gives "Barely".
        if(!Protection.IsLicensed&&!Protection.IsRestricted)
          result="Community";
        else
        if(!Protection.IsLicensed&&Protection.IsRestricted)
        {
          if(!Protection.HwLocked)
          {
            if(Protection.CanExpire)
            {
              if(Protection.ExpDays<180)
                result="License Error";
              else
                result="Barely";
            }
            else
              result="Full";
          }
          else
          if(!Protection.HwMatch)
            result="Hardware-Locked";
          else
          if(!Protection.CanExpire)
            result="Hardware-Locked";
          else
            result="Expired";
        }
        else
        if(Protection.IsLicensed)
        {
          // Matching and mismatching locks give the same label, so the label shows only the lock
          // type.
          if(Protection.HwLocked)
          {
            if(Protection.HwMatch)
              result="Hardware-Locked";
            else
              result="Hardware-Locked";
          }
          else
          if(Protection.DmLocked)
          {
            if(Protection.DmMatch)
              result="Domain-Locked";
            else
              result="Domain-Locked";
          }
          else
            result="Full";
        }
        else
          result="Restricted";
        return result;
      }
    }
    
    public static string ExpDate
    {
      get
      {
        // A date is shown only for an unlicensed state that can expire.
        if(Protection.IsLicensed)
          return "<None>";
        if(!Protection.CanExpire)
          return "<None>";
        string result;
        DateTime date=DateTime.Now;
        date=date.Date;
        // Today plus the days left: ExpDays 30 and ExpDay 10 give 20 days from today; once expired
        // the difference is negative, so the date lies in the past.
        date=date.AddDays((double)(Protection.ExpDays-Protection.ExpDay));
        result=date.ToString("dd-MM-yyyy");
        if(Protection.Expired)
        return result+" (Expired)";
        return result+" (Pending)";
      }
    }
    
    public static string Diag
    {
      get
      {
        string result;
        result="";
        string nl=System.Environment.NewLine;
        // Domain-lock fields are not included in this dump.
        result=result+"IsLicensed = "+Protection.IsLicensed.ToString()+nl;
        result=result+"IsRestricted = "+Protection.IsRestricted.ToString()+nl;
        result=result+"CanExpire = "+Protection.CanExpire.ToString()+nl;
        result=result+"Expired = "+Protection.Expired.ToString()+nl;
        result=result+"HwLocked = "+Protection.HwLocked.ToString()+nl;
        result=result+"HwMatch = "+Protection.HwMatch.ToString()+nl;
        result=result+"MustBlock = "+Protection.MustBlock.ToString()+nl;
        return result;
      }
    }
    
    public static string StatusCode
    {
      get
      {
        // "ML" by default, "LD" for a domain lock (which wins over "LH" for a hardware lock); if
        // the license can expire, the days left are appended, e.g. ExpDays 30, ExpDay 25 gives
        // "LH5", and "ML-3" once overdue.
        string result="ML";
        if(Protection.DmLocked)
        result="LD";else
        if(Protection.HwLocked)
        result="LH";
        if(Protection.CanExpire)
        result+=(Protection.ExpDays-Protection.ExpDay).ToString();
        return result;
      }
    }
  }
}
