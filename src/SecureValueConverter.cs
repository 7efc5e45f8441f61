/*
 * Makes any SecureValue<T> appear in JSON as its bare T: writing unwraps it and serializes the T
 * with the T type, and reading deserializes a T and wraps it in a new SecureValue<T> through its
 * one-argument constructor.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Writes a SecureValue as its plain value, and reads it back.
/// </summary>
public class SecureValueConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(SecureValue<>);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		Type valueType = value.GetType().GetGenericArguments()[0];
		// Looking up op_Implicit by a SecureValue<T> parameter picks the operator that yields T,
		// not the one that wraps a T.
		serializer.Serialize(writer, value.GetType().GetMethod("op_Implicit", new[] { value.GetType() }).Invoke(null, new[] { value }), valueType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		object value = serializer.Deserialize(reader, objectType.GetGenericArguments()[0]);
		return Activator.CreateInstance(objectType, value);
	}
}
