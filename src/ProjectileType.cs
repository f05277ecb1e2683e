/// <summary>
/// Defines two projectile kinds, with GPUOptimized as the zero default and CPUFollow second.
/// </summary>
public enum ProjectileType
{
	GPUOptimized,
	CPUFollow
}
