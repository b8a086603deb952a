/*
 * Draws a text progress bar in a status-strip label as a run of block characters, scaled so 100
 * percent fills maxChars.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sysatro.Edsim
{
  public class ProBar
  {
    private ToolStripStatusLabel statusLabel;
    private int maxChars;
    private const char BarChar= '█';
    private Random random;
    private int lastLength;
    
    public ProBar(ToolStripStatusLabel label, int maxchars)
    {
    this.statusLabel=label;
    this.maxChars=maxchars;
    this.random=new System.Random();
    label.Text="";
    label.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
    label.Font=new Font("Consolas",9,FontStyle.Regular,GraphicsUnit.Point,0);
  }
  
  public void Update(int perc)
  {
    int n=0;
    // A negative percent means indeterminate: a random length from maxChars/2 to
    // maxChars/2+maxChars/4-1, e.g. 20 to 29 for maxChars 40; otherwise 50 percent of 40 gives 20.
    if(perc<0)
      n=this.maxChars/2+this.random.Next(this.maxChars/4);
    else
      n=perc*this.maxChars/100;
    // Redraws only when the length changes, and Refresh on the parent strip makes the change
    // appear at once.
    if(this.lastLength!=n)
    {
      this.statusLabel.Text=new string('█',n);
      this.statusLabel.GetCurrentParent().Refresh();
      this.lastLength=n;
    }
  }
    }
}
