// Stand-in for SpreadsheetGear, written for this project: namespaces the program imports without
// using a member of them (a namespace needs a type to exist in an assembly).
namespace SpreadsheetGear.Formulas { internal static class Placeholder { } }
namespace SpreadsheetGear.Formatting { internal static class Placeholder { } }
namespace SpreadsheetGear.Data { internal static class Placeholder { } }
