namespace CymeRa.Core.Attributes;

/// <summary>
/// Marks a property whose value <see cref="Serialization.UserDataStorage"/> keeps between runs
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class StoreAttribute : Attribute
{
}
