namespace NormeTix.Droid.SynchronisationWS
{
	using System;
	using System.Web.Services;
	using System.Diagnostics;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;
	using System.ComponentModel;


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedSystemUsersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedSystemUsersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfSystemUser Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfSystemUser)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedSystemUserContractsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedSystemUserContractsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfSystemUserContract Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfSystemUserContract)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedSystemUserCouncilsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedSystemUserCouncilsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfSystemUserCouncil Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfSystemUserCouncil)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCompanyRelationshipsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCompanyRelationshipsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCompanyRelationship Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCompanyRelationship)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedClassificationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedClassificationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfClassification Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfClassification)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateAssetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateAssetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetLocationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetLocationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetLocation Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetLocation)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateAssetLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateAssetLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfAssetLocation Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfAssetLocation)(this.results[0]));
			}
		}
	}


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetDefinitionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetDefinitionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetDefinition Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetDefinition)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedReferencesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedReferencesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfReference Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfReference)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedReferenceItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedReferenceItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfReferenceItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfReferenceItem)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetReferenceItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetReferenceItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetReferenceItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetReferenceItem)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateAssetReferenceItemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateAssetReferenceItemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfAssetReferenceItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfAssetReferenceItem)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetType Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetType)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedInterventionAssetTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedInterventionAssetTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfInterventionAssetType Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfInterventionAssetType)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetTypeParentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetTypeParentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetTypeParent Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetTypeParent)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetClassesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetClassesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetClass Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetClass)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetGroupsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetGroupsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetGroup Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetGroup)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetHierarchiesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetHierarchiesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetHierarchy Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetHierarchy)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedContractAssetHierarchiesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedContractAssetHierarchiesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfContractAssetHierarchy Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfContractAssetHierarchy)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetHierarchyLevelsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetHierarchyLevelsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetHierarchyLevel Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetHierarchyLevel)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetHierarchyItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetHierarchyItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetHierarchyItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetHierarchyItem)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedAssetHierarchyItemAssetsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedAssetHierarchyItemAssetsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfAssetHierarchyItemAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfAssetHierarchyItemAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateAssetHierarchyItemAssetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateAssetHierarchyItemAssetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfAssetHierarchyItemAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfAssetHierarchyItemAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedContractAssetsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedContractAssetsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfContractAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfContractAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateContractAssetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateContractAssetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfContractAsset Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfContractAsset)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedContractAssetTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedContractAssetTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfContractAssetType Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfContractAssetType)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorksCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorksCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWork Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWork)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateCapitalWorkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateCapitalWorkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfCapitalWork Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfCapitalWork)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkTasksCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkTasksCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkTask Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkTask)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateCapitalWorkTaskCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateCapitalWorkTaskCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfCapitalWorkTask Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfCapitalWorkTask)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkFieldLogsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkFieldLogsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkFieldLog Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkFieldLog)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkTaskFieldLogsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkTaskFieldLogsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkTaskFieldLog Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkTaskFieldLog)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkActionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkAction Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkAction)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateCapitalWorkActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateCapitalWorkActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfCapitalWorkAction Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfCapitalWorkAction)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkTaskActionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkTaskActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkTaskAction Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkTaskAction)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateCapitalWorkTaskActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateCapitalWorkTaskActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfCapitalWorkTaskAction Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfCapitalWorkTaskAction)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class GetModifiedCapitalWorkActionReferenceItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal GetModifiedCapitalWorkActionReferenceItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public GetModifiedResponseOfCapitalWorkActionReferenceItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((GetModifiedResponseOfCapitalWorkActionReferenceItem)(this.results[0]));
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class InsertUpdateCapitalWorkActionReferenceItemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal InsertUpdateCapitalWorkActionReferenceItemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public InsertUpdateResponseOfCapitalWorkActionReferenceItem Result
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((InsertUpdateResponseOfCapitalWorkActionReferenceItem)(this.results[0]));
			}
		}
	}
}
