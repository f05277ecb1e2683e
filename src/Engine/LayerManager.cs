/*
 * Keeps a stack of layers in which the top one is enabled: adding a layer disables the previous
 * top, and removing one re-enables whichever layer is then on top. Add and remove calls made while
 * update runs are queued, then applied once the pass ends, removals first, so the list is never
 * changed while it is being iterated.
 */
using System.Collections.Generic;

namespace Engine
{
	public class LayerManager
	{
		private List<Layer> m_layers;
		private List<Layer> m_toAdd;
		private List<Layer> m_toRemove;
		/// <summary>
		/// True only while update iterates m_layers, and it routes add and remove calls to the
		/// pending lists.
		/// </summary>
		private bool m_inUpdate;

		/// <summary>
		/// Set by the most recent constructor and cleared by dispose.
		/// </summary>
		public static LayerManager Current = null;

		public LayerManager()
		{
			Current = this;
			m_layers = new List<Layer>(32);
			m_toAdd = new List<Layer>(32);
			m_toRemove = new List<Layer>(32);
		}

		public void addLayer(Layer layer)
		{
			if (m_inUpdate)
			{
				m_toAdd.Add(layer);
			}
			else
			{
				layer.init();

				int prevLayerIndex = m_layers.Count;
				if (prevLayerIndex > 0)
				{
					m_layers[prevLayerIndex - 1].disable();
				}
				
				if (!layer.Done)
				{
					m_layers.Add(layer);
					layer.enable();
				}
			}
		}

		public void removeLayer(Layer layer)
		{
			if (m_inUpdate)
			{
				m_toRemove.Add(layer);
			}
			else
			{
				layer.disable();
				layer.deinit();
                if (m_layers.Remove(layer))
                {
                    int layersCount = m_layers.Count;
                    if (layersCount > 0)
                    {
                        m_layers[layersCount - 1].enable();
                    }
                }
			}
		}

		public void removeAll()
		{
			if (m_inUpdate)
			{
				// Queues every layer from top to bottom, so they are removed in that order after
				// the pass.
				for (int i = m_layers.Count - 1; i >= 0; --i)
				{
					removeLayer(m_layers[i]);
				}
			}
			else
			{
				foreach (Layer layer in m_layers)
				{
					layer.disable();
					layer.deinit();
				}
				m_layers.Clear();
			}
		}

		public void update(float time)
		{
			m_inUpdate = true;

            foreach (Layer layer in m_layers)
            {
                layer.update(time);
            }

            m_inUpdate = false;
			
			// Pending removals run before pending additions.
			if (m_toRemove.Count > 0)
			{
				foreach (Layer layer in m_toRemove)
				{
					removeLayer(layer);
				}
				m_toRemove.Clear();
			}

			if (m_toAdd.Count > 0)
			{
				foreach (Layer layer in m_toAdd)
				{
					addLayer(layer);
				}
				m_toAdd.Clear();
			}
		}

		public string debugString()
		{
			string ret = string.Empty;
			foreach(Layer l in m_layers)
			{
				ret += l.GetType().ToString();
				ret += "\n";
			}

			return ret;
		}

		public void dispose()
		{
			Current = null;
			removeAll();
			m_layers = null;
			m_toAdd = null;
			m_toRemove = null;
		}
	}
}
