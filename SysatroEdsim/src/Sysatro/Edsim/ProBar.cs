using System;
using System.Windows.Forms;
using System.Drawing;
namespace Sysatro.Edsim
{
	/// <summary>
	/// Class for using a status label as a progress bar
	/// </summary>
	public class ProBar{
		private const char blockChar = '█';
		private ToolStripStatusLabel proLabel;
		private int charsMax;
		private Random r;
		private int charsLast;
		/// <summary>
		/// Constructor with a label and the number of chars to use
		/// </summary>
		/// <param name="label">ToolStripStatusLabel that will be printed in</param>
		/// <param name="maxchars">Maximum number of block chars to print</param>
		public ProBar(ToolStripStatusLabel label, int maxchars){
			proLabel = label;
			charsMax = maxchars;
			r = new Random();
			label.Text = "";
			label.TextAlign = ContentAlignment.MiddleLeft;
			// A monospaced font gives each block the same width.
			label.Font = new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		}
		/// <summary>
		/// Updates the progress based on the new value
		/// </summary>
		/// <param name="perc">New percentage value from 0-100, or a negative value for indeterminate.</param>
		public void Update(int perc){
			int charsCount = 0;
			if (perc >= 0){
				// For example, 40% with 20 chars gives 8 blocks, and integer division truncates.
				// Values above 100 exceed charsMax.
				charsCount = (perc * charsMax) / 100;
			} else {
				// With 20 chars this gives 10 to 14 blocks.
				charsCount = charsMax/2 + r.Next(charsMax/4); // show 50-75% progress
			}
			// The label is redrawn only when the block count changes. Refreshing the parent strip
			// forces the repaint immediately.
			if (charsLast != charsCount){
				proLabel.Text = new string(blockChar,charsCount);
				proLabel.GetCurrentParent().Refresh();
				charsLast = charsCount;
			}
		}
	}
}
