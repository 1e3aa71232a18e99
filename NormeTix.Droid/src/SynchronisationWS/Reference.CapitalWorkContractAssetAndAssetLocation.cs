namespace NormeTix.Droid.SynchronisationWS {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;

[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
public partial class CapitalWork : UploadableObject {
    
    public string Name;

    public string Description;
    
    /// <remarks/>
    public int CreatedUserID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<System.DateTime> PlannedStart;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<System.DateTime> PlannedFinish;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<System.DateTime> ActualStart;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<System.DateTime> ActualFinish;
    
    /// <remarks/>
    public string Location;
    
    /// <remarks/>
    public int SupervisorUserID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ClientID;
    
    /// <remarks/>
    public string ClientReference;
    
    /// <remarks/>
    public string OtherReference;
    
    /// <remarks/>
    public string OtherReference2;
    
    /// <remarks/>
    public int CapitalWorkTypeID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ContractID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> RoadID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> FromTDI;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ToTDI;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> Carriageway;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<bool> BothDirections;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<decimal> Area;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> MarkerID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> AssetID;
    
    /// <remarks/>
    public string BackgroundColour;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ContractRoadID;
}

/// <remarks/>
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
public partial class ContractAsset : UploadableObject {
    
    /// <remarks/>
    public int ContractID;
    
    /// <remarks/>
    public int AssetID;
    
    /// <remarks/>
    public bool UserAdded;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> QuickInspectionTypeID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<decimal> Cost;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ClassificationID;
    
    /// <remarks/>
    public string AlertNotes;
}

/// <remarks/>
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
public partial class AssetLocation : UploadableObject {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> Carriageway;
    
    /// <remarks/>
    public string Location;
    
    /// <remarks/>
    public int AssetID;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ChainageFrom;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> ChainageTo;
}
}
