/*
 * Leaderboard row in Parse's Leaderboard class, exposing only an untyped HighestLevel list, read
 * and written directly.
 */
using Parse;
using System.Collections;
using System.Collections.Generic;

[ParseClassName("Leaderboard")]
public class ParseLeaderboard : ParseObject
{
	//Properties	
	[ParseFieldName("highestLevel")]
	public IList HighestLevel {
		get { return GetProperty<IList>("HighestLevel"); }
		set { SetProperty<IList>(value, "HighestLevel"); }
	}
}
