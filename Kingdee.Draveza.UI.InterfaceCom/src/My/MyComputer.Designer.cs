namespace Kingdee.Draveza.UI.InterfaceCom.My {
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "11.0.0.0")]
    internal class MyComputer : Microsoft.VisualBasic.Devices.Computer {
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerHidden]
        public MyComputer() {
        }
    }
}
