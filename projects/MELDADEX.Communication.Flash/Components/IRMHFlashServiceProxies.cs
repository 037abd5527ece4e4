/*
 * Declares the proxy contracts for each Flash service kind. Each proxy pairs its service's config
 * type with a proxy init argument, and both gateway proxies share one generic base that fixes only
 * the gateway config type.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a proxy to a Flash gateway.
/// </summary>
public interface IRMHFlashGatewayProxy<T> : IRMHFlashServiceProxy<T, MELDADEXFlashGatewayProxyInitArgument>
    where T : MELDADEXFlashGatewayConfig
{
}

/// <summary>
/// Proxy to an input gateway; its config type matches the one IRMHFlashInputGateway is built on.
/// </summary>
public interface IRMHFlashInputGatewayProxy : IRMHFlashGatewayProxy<MELDADEXFlashInputGatewayConfig>
{
}

public interface IRMHFlashOutputGatewayProxy : IRMHFlashGatewayProxy<MELDADEXFlashOutputGatewayConfig>
{
}

public interface IRMHFlashBOProcessorProxy : IRMHFlashServiceProxy<MELDADEXFlashBOProcessorConfig, MELDADEXFlashBOProcessorProxyInitArgument>
{
}

public interface IRMHFlashCustomServiceProxy : IRMHFlashServiceProxy<MELDADEXFlashCustomServiceConfig, MELDADEXFlashCustomServiceProxyInitArgument>
{
}
