namespace NiisApiGateway.Resources
{
    /// <summary>
    /// The gateway's name for Business.Resources.NiisResources: the same strings, from the one
    /// NiisResources.resx of the Business assembly.
    /// </summary>
    public class NiisResources : Business.Resources.NiisResources
    {
    }
}
