/*
 * Builds a texture by combining layers of the same size into a colour buffer. setColor must be
 * called first, because it creates the buffer that blend and multiply write into. Reading Surface
 * writes the buffer into the texture, uploads it and drops the buffer, so further layers need a
 * new setColor.
 */
using UnityEngine;
using Engine;

namespace utils
{
	public class Composition
	{
		public const string TEXTURE_NAME = "composition_tex";

		public enum EType
		{
			Set,
			Blend,
			Multiply,
		}

		public Composition(int width, int height)
		{
			m_surface = new Texture2D(width, height);
			m_surface.name = TEXTURE_NAME;
			m_surface.filterMode = FilterMode.Trilinear;
			m_surface.anisoLevel = 9;
		}

		public void setColor( Color color )
		{
			int count = m_surface.width * m_surface.height;

			m_surfaceColors = new Color[ count ];

			for ( int i = 0; i < count; ++i ) {
				m_surfaceColors[i] = color;
			}
		}
		
		public void addLayer( Texture2D layer, Composition.EType type )
		{
			if ( layer.width != m_surface.width || layer.height != m_surface.height ) {
				// Sizes must match exactly because the pixel arrays are combined index by index.
				Logger.Crash("adding layer different size to surface");
			}
			
			if ( type == Composition.EType.Set ) {
				set ( layer );
			} else if ( type == Composition.EType.Blend ) {
				blend (layer);
			} else if ( type == Composition.EType.Multiply ){
				multiply (layer);
			}
		}
		
		public Texture2D Surface
		{
			get {
				m_surface.SetPixels(m_surfaceColors);
				m_surface.Apply();
				m_surfaceColors = null;
				return m_surface;
			}
		}
		
		private void set ( Texture2D layer )
		{
			Color[] colors = layer.GetPixels();
			m_surface.SetPixels(colors);
			colors = null;
		}

		private void blend ( Texture2D layer )
		{
			Color[] colors = layer.GetPixels();
			
			int length = colors.GetLength(0);
			
			for ( int i = 0; i < length; ++i ) {
				Color sc = m_surfaceColors[i];
				Color lc = colors[i];
				// Alpha-over using the layer's alpha. For example, layer red 1 at alpha 0.25 over
				// surface red 0.2 gives 0.25 + 0.15 = 0.4. The surface alpha is left unchanged.
				float a = lc.a;
				
				m_surfaceColors[i].r = (lc.r * a) + (sc.r * (1 - a) );
				m_surfaceColors[i].g = (lc.g * a) + (sc.g * (1 - a) );
				m_surfaceColors[i].b = (lc.b * a) + (sc.b * (1 - a) );
			}
			
			colors = null;
		}
		
		private void multiply ( Texture2D layer )
		{
			Color[] colors = layer.GetPixels();
			
			int length = colors.GetLength(0);
			
			for ( int i = 0; i < length; ++i ) {
				Color sc = m_surfaceColors[i];
				Color lc = colors[i];
				
				// Each channel is scaled by the layer, so 0.5 times 0.8 gives 0.4 and the result
				// never gets brighter. Alpha is kept.
				m_surfaceColors[i].r = lc.r * sc.r;
				m_surfaceColors[i].g = lc.g * sc.g;
				m_surfaceColors[i].b = lc.b * sc.b;
			}
			
			colors = null;
		}

		private Texture2D m_surface;
		private Color[] m_surfaceColors;
	}
}
