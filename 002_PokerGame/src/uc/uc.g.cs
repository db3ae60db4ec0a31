#pragma warning disable 1591

namespace PokerGame.uc {
    
    
    /// <summary>
    /// ucTickets
    /// </summary>
    public partial class ucTickets : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock txtTickets;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.MenuItem menuTickets;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock txtName;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock txtValue;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock txtQuantity;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SharedTheme;component/uc/uctickets.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\uc\ucTickets.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.txtTickets = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.menuTickets = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 3:
            this.txtName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.txtValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.txtQuantity = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
    
    /// <summary>
    /// ucAmount
    /// </summary>
    public partial class ucAmount : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 649
        internal System.Windows.Controls.Canvas canvasStacks;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal PokerGame.uc.ucStack ucStack1;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal PokerGame.uc.ucStack ucStack2;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal PokerGame.uc.ucStack ucStack3;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal PokerGame.uc.ucStack ucStack4;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.Border borderPot;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock lblPot;
        
        #line default
        #line hidden
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock lblAmount;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SharedTheme;component/uc/ucamount.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\uc\ucAmount.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.canvasStacks = ((System.Windows.Controls.Canvas)(target));
            return;
            case 2:
            this.ucStack1 = ((PokerGame.uc.ucStack)(target));
            return;
            case 3:
            this.ucStack2 = ((PokerGame.uc.ucStack)(target));
            return;
            case 4:
            this.ucStack3 = ((PokerGame.uc.ucStack)(target));
            return;
            case 5:
            this.ucStack4 = ((PokerGame.uc.ucStack)(target));
            return;
            case 6:
            this.borderPot = ((System.Windows.Controls.Border)(target));
            return;
            case 7:
            this.lblPot = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.lblAmount = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
