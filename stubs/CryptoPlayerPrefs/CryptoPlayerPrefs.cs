// Stand-in for the CryptoPlayerPrefs asset: keys and values kept encrypted (AES) through PlayerPrefs.
// This is the data encoding the game stores its prefs in.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class CryptoPlayerPrefs
{
	static readonly byte[] secret = SHA256.HashData(Encoding.UTF8.GetBytes("CryptoPlayerPrefs"));

	static string Key(string key)
	{
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("key:" + key)));
	}

	static Aes Cipher(string key)
	{
		Aes aes = Aes.Create();
		aes.Key = secret;
		aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(key));
		return aes;
	}

	static void Set(string key, string value)
	{
		using (Aes aes = Cipher(key))
			PlayerPrefs.SetString(Key(key), Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV)));
	}

	static string Get(string key)
	{
		if (!PlayerPrefs.HasKey(Key(key))) return null;
		using (Aes aes = Cipher(key))
			return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(PlayerPrefs.GetString(Key(key))), aes.IV));
	}

	public static bool HasKey(string key) { return PlayerPrefs.HasKey(Key(key)); }
	public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Key(key)); }

	public static void SetString(string key, string value) { Set(key, value); }
	public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
	public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

	public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
	public static int GetInt(string key, int defaultValue) { string v = Get(key); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
	public static float GetFloat(string key, float defaultValue) { string v = Get(key); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
}
