using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services.Protocols;

namespace NormeTix.Droid.SynchronisationWS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.inventory.example")]
    public class Asset : UploadableObject
    {
        public int CompanyID;

        public string Notes;

        public string Code;

        public bool CustomCode;

        public int AssetTypeID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? Direction;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? TDI;

        public int Stage;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? ConstructionDate;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? ConstructionCost;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? DisposalDate;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? DisposalCost;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? UsefulLife;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? AssetCriticalityID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? AssetConditionID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? ConditionDate;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? AssetRiskID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ParentAssetID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ChainageFrom;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ChainageTo;

        public string Name;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ClassificationID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ParentAssetPosition;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ParentAssetPositionOffsetX;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ParentAssetPositionOffsetY;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? UnitID;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? AssetGroupID;

        public string AlertNotes;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? Quantity;

        public string HierarchyPath;

        public string Barcode;

        public string CustomText1;

        public string CustomText2;

        public string CustomText3;

        public string CustomText4;

        public string CustomText5;

        public string CustomText6;

        public string CustomText7;

        public string CustomText8;

        public string CustomText9;

        public string CustomText10;

        public string CustomText11;

        public string CustomText12;

        public string CustomText13;

        public string CustomText14;

        public string CustomText15;

        public string CustomText16;

        public string CustomText17;

        public string CustomText18;

        public string CustomText19;

        public string CustomText20;

        public string CustomText21;

        public string CustomText22;

        public string CustomText23;

        public string CustomText24;

        public string CustomText25;

        public string CustomText26;

        public string CustomText27;

        public string CustomText28;

        public string CustomText29;

        public string CustomText30;

        public string CustomText31;

        public string CustomText32;

        public string CustomText33;

        public string CustomText34;

        public string CustomText35;

        public string CustomText36;

        public string CustomText37;

        public string CustomText38;

        public string CustomText39;

        public string CustomText40;

        public string CustomText41;

        public string CustomText42;

        public string CustomText43;

        public string CustomText44;

        public string CustomText45;

        public string CustomText46;

        public string CustomText47;

        public string CustomText48;

        public string CustomText49;

        public string CustomText50;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber1;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber2;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber3;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber4;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber5;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber6;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber7;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber8;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber9;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber10;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber11;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber12;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber13;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber14;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber15;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber16;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber17;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber18;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber19;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber20;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber21;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber22;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber23;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber24;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber25;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber26;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber27;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber28;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber29;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber30;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber31;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber32;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber33;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber34;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber35;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber36;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber37;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber38;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber39;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber40;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber41;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber42;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber43;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber44;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber45;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber46;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber47;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber48;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber49;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public decimal? CustomNumber50;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit1;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit2;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit3;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit4;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit5;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit6;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit7;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit8;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit9;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit10;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit11;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit12;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit13;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit14;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit15;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit16;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit17;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit18;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit19;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit20;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit21;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit22;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit23;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit24;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit25;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit26;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit27;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit28;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit29;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit30;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit31;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit32;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit33;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit34;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit35;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit36;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit37;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit38;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit39;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit40;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit41;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit42;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit43;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit44;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit45;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit46;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit47;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit48;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit49;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? CustomBit50;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate1;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate2;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate3;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate4;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate5;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate6;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate7;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate8;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate9;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate10;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate11;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate12;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate13;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate14;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate15;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate16;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate17;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate18;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate19;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate20;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate21;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate22;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate23;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate24;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate25;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate26;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate27;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate28;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate29;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate30;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate31;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate32;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate33;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate34;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate35;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate36;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate37;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate38;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate39;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate40;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate41;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate42;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate43;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate44;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate45;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate46;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate47;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate48;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate49;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.DateTime? CustomDate50;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID1;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID2;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID3;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID4;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID5;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID6;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID7;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID8;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID9;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID10;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID11;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID12;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID13;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID14;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID15;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID16;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID17;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID18;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID19;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID20;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID21;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID22;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID23;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID24;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID25;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID26;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID27;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID28;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID29;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID30;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID31;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID32;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID33;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID34;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID35;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID36;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID37;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID38;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID39;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID40;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID41;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID42;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID43;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID44;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID45;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID46;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID47;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID48;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID49;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? CustomReferenceItemID50;
    }
}
