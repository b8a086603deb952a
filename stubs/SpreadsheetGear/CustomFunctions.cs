// Stand-in for SpreadsheetGear, written for this project: functions the program adds to a
// workbook set; formulas in any of its workbooks can call them by their class name.
using System.Collections.Generic;
using System.Globalization;

namespace SpreadsheetGear.CustomFunctions
{
    public abstract class Function
    {
        protected Function() { }
        public string Name => GetType().Name;
        public abstract void Evaluate(IArguments arguments, IValue result);
    }

    public class IArguments
    {
        readonly List<object> values;
        internal IArguments(List<object> values) { this.values = values; }
        public int Count => values.Count;
        public string GetText(int index) => values[index] is double d ? d.ToString(CultureInfo.CurrentCulture) : values[index]?.ToString() ?? "";
    }

    public class IValue
    {
        internal string text;
        public string Text { set => text = value; }
    }
}
