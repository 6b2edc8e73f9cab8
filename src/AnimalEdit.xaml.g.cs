#pragma warning disable 1591

namespace SyreLin {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
	public partial class AnimalEdit : global::Xamarin.Forms.ContentPage {
		
		private global::Xamarin.Forms.Label labelTitle;
		
		private global::Xamarin.Forms.ActivityIndicator awaitActivityIndicator;
		
		private global::Xamarin.Forms.Label labelRpNumber;
		
		private global::Xamarin.Forms.Label labelRpNumberValue;
		
		private global::Xamarin.Forms.Label labelLongName;
		
		private global::Xamarin.Forms.Entry entryLongName;
		
		private global::Xamarin.Forms.Label labelSpecies;
		
		private global::SyreLin.MyPicker pickerSpecies;
		
		private global::Xamarin.Forms.Label labelBreed;
		
		private global::Xamarin.Forms.Entry entryBreed;
		
		private global::Xamarin.Forms.Label labelCategory;
		
		private global::Xamarin.Forms.Entry entryCategory;
		
		private global::Xamarin.Forms.Label labelMale;
		
		private global::Xamarin.Forms.Switch switchMale;
		
		private global::Xamarin.Forms.Label labelBirthDate;
		
		private global::Xamarin.Forms.DatePicker entryBirthDate;
		
		private global::Xamarin.Forms.Label labelBirthWeight;
		
		private global::Xamarin.Forms.Entry entryBirthWeight;
		
		private global::Xamarin.Forms.Label labelRpDam;
		
		private global::Xamarin.Forms.Entry entryRpDam;
		
		private global::Xamarin.Forms.Label labelDamName;
		
		private global::Xamarin.Forms.Entry entryDamName;
		
		private global::Xamarin.Forms.Label labelRpSire;
		
		private global::Xamarin.Forms.Entry entryRpSire;
		
		private global::Xamarin.Forms.Label labelSireName;
		
		private global::Xamarin.Forms.Entry entrySireName;
		
		private global::Xamarin.Forms.Label labelHerd;
		
		private global::SyreLin.MyPicker pickerHerd;
		
		private global::Xamarin.Forms.Label labelComments;
		
		private global::Xamarin.Forms.Entry entryComments;
		
		private global::Xamarin.Forms.Label labelRfidTag;
		
		private global::Xamarin.Forms.Entry entryRfidTag;
		
		private global::Xamarin.Forms.Button buttonUpdate;
		
		private void InitializeComponent() {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AnimalEdit));
			labelTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelTitle");
			awaitActivityIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "awaitActivityIndicator");
			labelRpNumber = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelRpNumber");
			labelRpNumberValue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelRpNumberValue");
			labelLongName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelLongName");
			entryLongName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryLongName");
			labelSpecies = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelSpecies");
			pickerSpecies = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::SyreLin.MyPicker>(this, "pickerSpecies");
			labelBreed = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelBreed");
			entryBreed = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryBreed");
			labelCategory = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelCategory");
			entryCategory = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryCategory");
			labelMale = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelMale");
			switchMale = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "switchMale");
			labelBirthDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelBirthDate");
			entryBirthDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker>(this, "entryBirthDate");
			labelBirthWeight = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelBirthWeight");
			entryBirthWeight = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryBirthWeight");
			labelRpDam = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelRpDam");
			entryRpDam = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryRpDam");
			labelDamName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelDamName");
			entryDamName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryDamName");
			labelRpSire = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelRpSire");
			entryRpSire = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryRpSire");
			labelSireName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelSireName");
			entrySireName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entrySireName");
			labelHerd = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelHerd");
			pickerHerd = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::SyreLin.MyPicker>(this, "pickerHerd");
			labelComments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelComments");
			entryComments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryComments");
			labelRfidTag = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "labelRfidTag");
			entryRfidTag = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryRfidTag");
			buttonUpdate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "buttonUpdate");
		}
	}
}

#pragma warning restore 1591
