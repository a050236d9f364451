// Stand-in for CodeStage Anti-Cheat's ObscuredInt and ObscuredBool: plain values with the conversions and operators callers use.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		int _value;

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt { _value = value }; }

		public static implicit operator int(ObscuredInt value) { return value._value; }

		public static ObscuredInt operator ++(ObscuredInt value) { return value._value + 1; }

		public static ObscuredInt operator --(ObscuredInt value) { return value._value - 1; }
	}

	public struct ObscuredBool
	{
		bool _value;

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool { _value = value }; }

		public static implicit operator bool(ObscuredBool value) { return value._value; }
	}
}
