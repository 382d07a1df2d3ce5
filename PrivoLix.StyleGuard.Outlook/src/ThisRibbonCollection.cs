namespace PrivoLix.StyleGuard.Outlook {
    using Microsoft.Office.Tools.Ribbon;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase {
        
        internal StylesRibbon StyleRibbon {
            get {
                return this.GetRibbon<StylesRibbon>();
            }
        }
        
        internal ThisRibbonCollection(RibbonFactory factory) : 
                base(factory) {
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector] {
            get {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer] {
            get {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
