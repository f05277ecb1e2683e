/*
 * Keeps a 128 by 128 mask texture in which each texel is one grid cell, either marked (white,
 * value 1) or clear (black, value 0). Both setCells overloads write the color and value arrays and
 * then rebuild the texture. The rebuild also paints one-cell gaps between marked cells white. Init
 * creates the shared Instance and Dispose releases it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace rendering
{
	public class TerrainGridTexture
	{
		public static TerrainGridTexture Instance = null;
		private const int TEXTURE_SIZE = 128;
		private Texture2D m_texture;
		private Color[] m_textureColors;
		/// <summary>
		/// Output buffer for updateTexture, so gap filling never alters the stored colors or
		/// values.
		/// </summary>
		private Color[] m_scratchColors;
		/// <summary>
		/// Holds 1 for marked cells and 0 for clear ones. Only these values drive gap filling.
		/// </summary>
		private float[] m_textureValues;

		public static void Init()
		{
			Instance = new TerrainGridTexture();
		}

		public static void Dispose()
		{
			Instance.dispose();
			Instance = null;
		}

		private void dispose()
		{
			m_texture = null;
			m_textureColors = null;
			m_textureValues = null;
		}

		private TerrainGridTexture()
		{
			Instance = this;
			m_texture = Resources.Load<Texture2D>("World/ConstructionMask");
			int size = TEXTURE_SIZE * TEXTURE_SIZE;
			m_textureColors = new Color[size];
			m_scratchColors = new Color[size];
			m_textureValues = new float[size];
			for(int i=0; i<size; i++)
			{
				m_textureColors[i] = Color.black;
				m_textureValues[i] = 0.0f;
			}
			m_texture.SetPixels(m_textureColors);
		}
		
		public void setCells(List<Vector3> cells, bool add)
		{
			foreach(Vector3 cell in cells)
			{
				int x = (int)cell.x;
				int z = (int)cell.z;
				float maskValue = (add) ? 1.0f : 0.0f;
				// Row-major layout: x and z are truncated to ints and must each fall in 0 to 127.
				int index = (z * TEXTURE_SIZE) + x;
				m_textureColors[index] = (add) ? Color.white : Color.black;
				m_textureValues[index] = maskValue;
			}
			updateTexture();
		}

		public void setCells(int xPos, int zPos, int size, bool add)
		{
			// The square is centred on the cell. For xPos 10 and size 3, the half-width is 1.5 and
			// x runs 9.0, 10.0, 11.0. For size 2, x runs 9.5 and 10.5, giving cells 9 and 10.
			float distFromThis = (float)size;
			distFromThis *= 0.5f;
			for (float x = xPos + 0.5f - distFromThis; x < xPos + 0.5f + distFromThis; ++x)
			{
				for (float z = zPos + 0.5f - distFromThis; z < zPos + 0.5f + distFromThis; ++z)
				{
					int posX = (int)x;
					int posZ = (int)z;

					float maskValue = (add) ? 1.0f : 0.0f;
					int index = (posZ * TEXTURE_SIZE) + posX;
					m_textureColors[index] = (add) ? Color.white : Color.black;
					m_textureValues[index] = maskValue;
				}
			}
			updateTexture();
		}
		
		void updateTexture()
		{
			// Each rebuild starts again from the stored colors, so a gap stops showing once a
			// neighbour is cleared.
			m_textureColors.CopyTo(m_scratchColors, 0);
			// The border rows and columns are skipped so every neighbour offset stays inside the
			// arrays.
			for (int x = 1; x < TEXTURE_SIZE - 1; ++x)
			{
				for (int y = 1; y < TEXTURE_SIZE - 1; ++y)
				{
					int index = (x * TEXTURE_SIZE) + y;
					if (m_textureValues[index] == 0.0f)
					{
						// A clear cell is filled when both of its row neighbours, or both of its
						// column neighbours, are marked.
						if ((m_textureValues[index - 1] == 1.0f && m_textureValues[index + 1] == 1.0f) || 
						(m_textureValues[index - TEXTURE_SIZE] == 1.0f && m_textureValues[index + TEXTURE_SIZE] == 1.0f))
						{
							m_scratchColors[index] = Color.white;
						}
						else if (m_textureValues[index - TEXTURE_SIZE - 1] == 1.0f && m_textureValues[index - TEXTURE_SIZE + 1] == 1.0f
						         && m_textureValues[index + TEXTURE_SIZE - 1] == 1.0f && m_textureValues[index + TEXTURE_SIZE + 1] == 1.0f)
						{
							m_scratchColors[index] = Color.white;
						}
					}
				}
			}

			// Apply uploads the pixels set here to the GPU.
			m_texture.SetPixels(m_scratchColors);
			m_texture.Apply();
		}
	}
}
