using UnityEngine;

namespace rendering
{
	/// <summary>
	/// A decal laid flat on the ground under its object: Width by Height, one slot
	/// (TextureAtlasIndex) of a square atlas of NumAtlasTextures slots whose texture is
	/// TextureSize pixels wide, tinted with Tint. Static decals are baked into the map when it is
	/// built (Creator); init makes the decal object at once.
	/// </summary>
	public class DecalTemplate : MonoBehaviour
	{
		public float Width = 1f;
		public float Height = 1f;
		public int TextureSize = 256;
		public int NumAtlasTextures = 1;
		public int TextureAtlasIndex;
		public Color Tint = Color.white;
		public bool IsStatic;

		private Material m_material;
		private GameObject m_decal;

		public Material Material
		{
			get { return m_material; }
		}

		public GameObject Decal
		{
			get { return m_decal; }
		}

		public void init(Transform parent, Material material)
		{
			m_material = material;
			if (m_decal != null)
			{
				Destroy(m_decal);
			}
			m_decal = DecalManager.CreateDecalObject(this, parent);
			m_decal.transform.position = transform.position;
		}

		/// <summary>
		/// The atlas rectangle (x, y, width, height in uv) of the decal's slot, kept half a texel
		/// inside so that the neighbouring slots do not bleed in.
		/// </summary>
		public Rect atlasRect()
		{
			int side = Mathf.Max(1, Mathf.RoundToInt(Mathf.Sqrt(NumAtlasTextures)));
			int index = Mathf.Clamp(TextureAtlasIndex, 0, side * side - 1);
			float size = 1f / side;
			float inset = TextureSize > 0 ? 0.5f / TextureSize : 0f;
			return new Rect((index % side) * size + inset, (index / side) * size + inset, size - 2f * inset, size - 2f * inset);
		}
	}
}
