namespace BRAVANIA.Flow.Abstractions;

/// <summary>Production flow orchestration, handed in by the host.</summary>
public interface IFlowOrchestrationService
{
    Task<FlowResult> ResetProductionAsync();
}

/// <summary>Outcome of a flow operation.</summary>
public sealed class FlowResult
{
    public bool Success { get; set; }

    public string? Error { get; set; }

    public string? Message { get; set; }
}
