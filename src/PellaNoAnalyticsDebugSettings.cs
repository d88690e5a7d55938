/// <summary>
/// Value type carrying one debugMode flag; being a struct, it is copied on assignment.
/// </summary>
public struct PellaNoAnalyticsDebugSettings
{
	public bool debugMode;
}
