namespace TorbeRo.Shared.DynamicProxies.Attributes
{
    /// <summary>A validation attribute whose rule depends on another property; the proxy fills in that property's value before validating.</summary>
    public interface IDependAttribute
    {
        string DependentProperty { get; set; }
        object DependPropertyValue { get; set; }
    }
}
