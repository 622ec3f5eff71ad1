/*
 * Adds extension methods for an in-place list shuffle, string reversal and number formatting with
 * thousands separators or K and M abbreviations.
 */
using System;
using System.Collections.Generic;

public static class Extensions {

	public static void Shuffle<T>(this IList<T> list)
	{
		System.Random rng = new System.Random();
	    int n = list.Count;
		// Fisher–Yates: n walks down from the end, and each slot is swapped with a random slot at
		// or before it.
		while (n > 1) {
			n--;
			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
	
	public static string Reverse(this string s)
    {
        char[] charArray = s.ToCharArray();
        Array.Reverse( charArray );
        return new string( charArray );
    }
	
	public static string CommaFormat(this int num) {
		return num.ToString("#,0");
	}
	
	public static string KiloFormat(this int num) {
		// Examples: 123,456,789 becomes 123M; 1,500,000 becomes 1.5M; 123,456 becomes 123K by
		// integer division; 12,345 becomes 12.3K; negative numbers fall through to comma format.
		if(num >= 100000000) {
	        return (num / 1000000).ToString("#,0M");
	    }
	    if(num >= 1000000) {
	        return (num / 1000000D).ToString("0.#") + "M";
	    }
	    if(num >= 100000) {
	       return (num / 1000).ToString("0.#") + "K";
	    }
	    if(num >= 10000) {
	        return (num / 1000D).ToString("0.#") + "K";
	    }
	    return num.ToString("#,0");
	}
	
	public static string KiloFormat(this CodeStage.AntiCheat.ObscuredTypes.ObscuredInt num) {
		return ((int)num).KiloFormat();
	}
	
	/// <summary>
	/// The cast truncates toward zero, so 9999.9 formats as 9,999.
	/// </summary>
	public static string KiloFormat(this float num) {
		return ((int)num).KiloFormat();
	}
 
}
