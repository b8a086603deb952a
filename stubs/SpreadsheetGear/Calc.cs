// Stand-in for SpreadsheetGear, written for this project: formulas are evaluated through EPPlus
// 4.5.3.3 on a copy of the workbook's cells, with the custom functions the program registered.
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;

namespace SpreadsheetGear
{
    internal static class Calc
    {
        internal static void Run(IWorkbook book)
        {
            book.dirty = false;
            var sheets = book.sheets.OfType<IWorksheet>().ToList();
            if (!sheets.Any(ws => ws.cells.Values.Any(c => c.Formula != null))) return;
            using (var package = new ExcelPackage())
            {
                var map = new Dictionary<IWorksheet, ExcelWorksheet>();
                foreach (var ws in sheets)
                {
                    var x = map[ws] = package.Workbook.Worksheets.Add(Xlsx.LegalSheetName(ws.Name));
                    foreach (var kv in ws.cells)
                    {
                        var target = x.Cells[IWorksheet.Row(kv.Key) + 1, IWorksheet.Col(kv.Key) + 1];
                        if (kv.Value.Formula != null) target.Formula = kv.Value.Formula;
                        else if (kv.Value.Value != null) target.Value = kv.Value.Value;
                    }
                }
                Xlsx.WriteNames(book, package, map);
                foreach (var f in book.WorkbookSet.functions)
                    package.Workbook.FormulaParserManager.AddOrReplaceFunction(f.Name.ToLowerInvariant(), new FunctionAdapter(f));
                try { package.Workbook.Calculate(); }
                catch (Exception) { return; }
                foreach (var ws in sheets)
                    foreach (var kv in ws.cells.Where(kv => kv.Value.Formula != null))
                    {
                        object v = map[ws].Cells[IWorksheet.Row(kv.Key) + 1, IWorksheet.Col(kv.Key) + 1].Value;
                        kv.Value.Value = v is ExcelErrorValue e ? e.ToString() : IRange.Normalize(v);
                    }
            }
            book.WorkbookSet.view?.RaiseCalculate();
        }

        /// <summary>Lets EPPlus call a function the program registered with <c>IWorkbookSet.Add</c>.</summary>
        class FunctionAdapter : ExcelFunction
        {
            readonly CustomFunctions.Function function;
            public FunctionAdapter(CustomFunctions.Function function) { this.function = function; }

            public override CompileResult Execute(IEnumerable<FunctionArgument> arguments, ParsingContext context)
            {
                var values = arguments.Select(a => a.Value is ExcelDataProvider.IRangeInfo r ? r.FirstOrDefault()?.Value : a.Value).ToList();
                var result = new CustomFunctions.IValue();
                try { function.Evaluate(new CustomFunctions.IArguments(values), result); }
                catch (Exception) { return new CompileResult("#VALUE!", DataType.String); }
                return new CompileResult(result.text ?? "", DataType.String);
            }
        }
    }
}
