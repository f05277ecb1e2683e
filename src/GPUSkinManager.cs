using System.IO;
using UnityEngine;

/// <summary>
/// The GPU skinning data kept on disk under the cache folder.
/// </summary>
public partial class GPUSkinManager
{
	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "GPUSkin"); }
	}

	/// <summary>
	/// Readies the cache folder that the skins' baked animation data is kept in, as a scene with
	/// skinned units starts.
	/// </summary>
	public static void Initialize()
	{
		Directory.CreateDirectory(CACHE_PATH);
		initializeSkins();
	}

	/// <summary>
	/// After the frame's animations: the skins to draw this frame are taken again.
	/// </summary>
	public static void LateUpdate()
	{
		updateSkins();
	}

	// The skins of the scene (GPUSkinManager.Core.cs).
	static partial void initializeSkins();
	static partial void updateSkins();

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
