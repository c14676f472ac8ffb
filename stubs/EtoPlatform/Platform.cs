// Stand-in for the Eto platform Rhino gives plug-ins (no package registry here serves one): registers the
// Windows Forms handlers for the Eto controls ZenviNia creates; any other Eto control is not found in it.
using Eto.Forms;

namespace ZenviNia.EtoPlatform
{
    public class Platform : Eto.Platform
    {
        public override string ID => "ZenviNia.WinForms";
        public override bool IsDesktop => true;

        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Dialog.IHandler>(() => new DialogHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<CheckBox.IHandler>(() => new CheckBoxHandler());
            Add<TextArea.IHandler>(() => new TextAreaHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
        }
    }
}
