namespace PrivoLix.StyleGuard.Core.ProvisioningService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum SGErrorCode {
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        BadUser,
        
        /// <remarks/>
        InvalidActivationCode,
        
        /// <remarks/>
        InactiveActivationCode,
        
        /// <remarks/>
        RenewalPastAllowedDate,
        
        /// <remarks/>
        InvalidCollection,
        
        /// <remarks/>
        CancelledActivationCode,
        
        /// <remarks/>
        ActivateCodeNotInCollection,
        
        /// <remarks/>
        TooManyActivations,
        
        /// <remarks/>
        InvalidBatchID,
        
        /// <remarks/>
        Fail,
        
        /// <remarks/>
        ExpiredActivationCode,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ValidateActivationCompletedEventHandler(object sender, ValidateActivationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetActiveCollectionsCompletedEventHandler(object sender, GetActiveCollectionsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ActivateCollectionCompletedEventHandler(object sender, ActivateCollectionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetLatestCollectionFileCompletedEventHandler(object sender, GetLatestCollectionFileCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetUpdateMessagesCompletedEventHandler(object sender, GetUpdateMessagesCompletedEventArgs e);

    public partial class ValidateActivationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal ValidateActivationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    public partial class GetActiveCollectionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal GetActiveCollectionsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    public partial class ActivateCollectionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal ActivateCollectionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    public partial class GetLatestCollectionFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal GetLatestCollectionFileCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    public partial class GetUpdateMessagesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal GetUpdateMessagesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }
}
