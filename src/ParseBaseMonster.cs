/*
 * Monster template stored in Parse's BaseMonster class, with asset, element, name, flying flag,
 * power level and a number, each read and written straight through the Parse SDK.
 */
using Parse;

[ParseClassName("BaseMonster")]
public class ParseBaseMonster : ParseObject
{
	//Properties
	[ParseFieldName("ASSETNAME")]
	public string ASSETNAME {
		get { return GetProperty<string>("ASSETNAME"); }
		set { SetProperty<string>(value, "ASSETNAME"); }
	}
	
	[ParseFieldName("ELEMENTNAME")]
	public string ELEMENTNAME {
		get { return GetProperty<string>("ELEMENTNAME"); }
		set { SetProperty<string>(value, "ELEMENTNAME"); }
	}
	
	[ParseFieldName("MONSTERNAME")]
	public string MONSTERNAME {
		get { return GetProperty<string>("MONSTERNAME"); }
		set { SetProperty<string>(value, "MONSTERNAME"); }
	}
	
	[ParseFieldName("FLYING")]
	public bool FLYING {
		get { return GetProperty<bool>("FLYING"); }
		set { SetProperty<bool>(value, "FLYING"); }
	}
	
	[ParseFieldName("POWERLEVEL")]
	public int POWERLEVEL {
		get { return GetProperty<int>("POWERLEVEL"); }
		set { SetProperty<int>(value, "POWERLEVEL"); }
	}
	
	[ParseFieldName("MONSTERNUMBER")]
	public int MONSTERNUMBER {
		get { return GetProperty<int>("MONSTERNUMBER"); }
		set { SetProperty<int>(value, "MONSTERNUMBER"); }
	}
}
