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
}
