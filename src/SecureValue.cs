using Newtonsoft.Json;

/// <summary>
/// A value of the save. Converts from and to its value, and is serialized as the plain value.
/// </summary>
[JsonConverter(typeof(SecureValueConverter))]
public class SecureValue<T>
{
	private T _value;

	public SecureValue(T value)
	{
		_value = value;
	}

	public static implicit operator SecureValue<T>(T value)
	{
		return new SecureValue<T>(value);
	}

	public static implicit operator T(SecureValue<T> secureValue)
	{
		return secureValue == null ? default(T) : secureValue._value;
	}

	public override string ToString()
	{
		return _value.ToString();
	}
}
