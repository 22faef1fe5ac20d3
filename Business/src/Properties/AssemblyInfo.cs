using System.Runtime.CompilerServices;

// The gateway names NiisResources under its own namespace by deriving from Business.Resources.NiisResources.
[assembly: InternalsVisibleTo("NiisApiGateway")]
