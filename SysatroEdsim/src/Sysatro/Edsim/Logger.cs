/*
 * Appends messages to a rich text box, with a chosen number of newlines before and after each one.
 * In timed mode, each message is preceded by the milliseconds since the previous call. The timing
 * mode persists until a call passes a new value.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
namespace Sysatro.Edsim
{
		public class Logger
		{
				public Stopwatch timer;
				private RichTextBox logView;
				private bool isTimed;
				public Logger(RichTextBox txtBox)
				{
						timer = new Stopwatch();
						logView = txtBox;
				}
				/// <summary>
				/// The shorter overloads default to no leading newline and one trailing newline.
				/// </summary>
				public void Out(string text, bool? isTimed = null)
				{
						Out(0, text, 1, isTimed);
				}
				public void Out(int feeds, string text, bool? isTimed = null)
				{
						Out(feeds, text, 1, isTimed);
				}
				public void Out(string text, int feeds, bool? isTimed = null)
				{
						Out(0, text, feeds, isTimed);
				}
				public void Out(int preFeeds, string text, int postFeeds, bool? isTimed = null)
				{
						// Uses the mode left by the previous call, before this call's isTimed is
						// applied. E.g. Out("Loading", true) followed by Out("done") writes "  123
						// ms - ", a newline, then "done".
						if (this.isTimed){
								logView.AppendText(timer.ElapsedMilliseconds.ToString().PadLeft(5) + " ms - "); 
								logView.AppendText(Environment.NewLine);
						}
						addFeeds(preFeeds);
						logView.AppendText(text);
						addFeeds(postFeeds);
						
						// restart timer
						if (isTimed.HasValue){
								this.isTimed = (bool)isTimed;
						}
						if (this.isTimed){
								timer.Restart();
						} else {
								timer.Reset();
						}
						
						// Moves the caret to the end and scrolls so the newest text is visible.
						logView.SelectionLength = 0;
						logView.SelectionStart = logView.Text.Length;
						logView.ScrollToCaret();
				}
				private void addFeeds(int count)
				{
						for (int i = 0; i < count; i++){
								logView.AppendText(Environment.NewLine);
						}
				}
		}
}
