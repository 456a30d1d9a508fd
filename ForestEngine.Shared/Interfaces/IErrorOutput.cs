/*
 * Contract for an object that can report an error as a string.
 */
namespace ForestEngine.Shared.Interfaces;

public interface IErrorOutput
{
    string GetError();
}
