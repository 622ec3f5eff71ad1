// Stand-in for the Anti-Cheat Toolkit's obscured types: the value kept XOR-ed with the crypto key it
// was stored under; converts to and from int/float so it reads as a plain number.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		static int cryptoKey = 444444;
		int key, hidden;

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt { key = cryptoKey, hidden = value ^ cryptoKey }; }
		public static implicit operator int(ObscuredInt value) { return value.hidden ^ value.key; }
		public override string ToString() { return ((int)this).ToString(); }
	}

	public struct ObscuredFloat
	{
		static int cryptoKey = 230887;
		int key, hidden;

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat { key = cryptoKey, hidden = BitConverter.SingleToInt32Bits(value) ^ cryptoKey }; }
		public static implicit operator float(ObscuredFloat value) { return BitConverter.Int32BitsToSingle(value.hidden ^ value.key); }
		public override string ToString() { return ((float)this).ToString(); }
	}
}
