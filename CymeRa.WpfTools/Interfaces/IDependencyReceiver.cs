namespace CymeRa.WpfTools.Interfaces;

/// <summary>
/// Optional Custom DependencyServices Interface
/// This interface allows for custom dependency services to be get,
/// regardless of a service locator object present.
/// </summary>
public interface IDependencyReceiver
{
    /// <summary>
    /// This method injects the proper dependencies into the object.
    /// </summary>
    void Inject(params object[] dependency);
}
