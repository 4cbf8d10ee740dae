namespace GartaZo.WSTransfer {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TransferSoap", Namespace="http://services.brasavex.com/ws/Transfer")]
    public partial class Transfer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public Transfer() {
            this.Url = "https://services.storageapi.example/ws/Transfer.asmx";
        }
        
        /// <remarks/>
        public event AppendFileCompletedEventHandler AppendFileCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.brasavex.com/ws/Transfer/AppendFile", RequestNamespace="http://services.brasavex.com/ws/Transfer", ResponseNamespace="http://services.brasavex.com/ws/Transfer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AppendFile(string accessToken, string path, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileData, bool endOfFile) {
            this.Invoke("AppendFile", new object[] {
                        accessToken,
                        path,
                        fileData,
                        endOfFile});
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void AppendFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
