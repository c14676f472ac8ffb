// Stand-in for the Tekla Structures macro builder (TeklaMacroBuilder): builds the macro's steps as
// text; Run hands the script to the in-memory model, which keeps it, as there is no user interface
// to play it in.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TeklaMacroBuilder
{
    public class MacroBuilder
    {
        private readonly StringBuilder mScript = new StringBuilder();

        private MacroBuilder Step(string name, params string[] args)
        {
            mScript.Append(name).Append('(').Append(string.Join(", ", args.Select(a => "\"" + (a ?? "").Replace("\"", "\\\"") + "\""))).AppendLine(");");
            return this;
        }

        public MacroBuilder Callback(string callback, string parameter, string dialog) { return Step("Callback", callback, parameter, dialog); }
        public MacroBuilder TabChange(string dialog, string tabs, string tab) { return Step("TabChange", dialog, tabs, tab); }
        public MacroBuilder ValueChange(string dialog, string field, string value) { return Step("ValueChange", dialog, field, value); }
        public MacroBuilder PushButton(string button, string dialog) { return Step("PushButton", button, dialog); }
        public MacroBuilder FileSelection(string[] files) { return Step("FileSelection", files ?? new string[0]); }

        public void Run() { Tekla.Structures.Model.InMemoryModel.Macros.Add(mScript.ToString()); }
    }
}
