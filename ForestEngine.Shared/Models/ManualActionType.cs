/*
 * Kinds of manual edit kept in ManualAction, with None as the default.
 */
namespace ForestEngine.Shared.Models;

public enum ManualActionType
{
    None,
    AddStack,
    RemoveStack,
    EditLength,
    EditLowerBase,
}
