/*
 * Declares the access modes Edit, View and Auto.
 */
namespace ForestEngine.Models;

public enum AccessMode
{
    Edit,
    View,
    Auto
}
