using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// Makes an object from a prefab (by URL, "bundle:name" or a Resources path) at a position and
	/// rotation, tints it with a LUT row when one is given (0 is none), and hands it to the
	/// callback. A prefab from a bundle that has not arrived yet is made when it arrives.
	/// </summary>
	public class CreateObject : CombatEvent
	{
		public delegate void OnObjectCreated(GameObject obj);

		private string m_url;
		private OnObjectCreated m_onCreated;
		private Vector3 m_position;
		private Quaternion m_rotation;
		private int m_lutIndex;

		public CreateObject(string url, OnObjectCreated onCreated, Vector3 position, Quaternion rotation)
			: this(url, onCreated, position, rotation, 0)
		{
		}

		public CreateObject(string url, OnObjectCreated onCreated, Vector3 position, Quaternion rotation, int lutIndex)
			: base(0)
		{
			m_url = url;
			m_onCreated = onCreated;
			m_position = position;
			m_rotation = rotation;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			if (string.IsNullOrEmpty(m_url))
			{
				return;
			}
			ResourceLoader.Load<GameObject>(m_url, onLoaded, null);
		}

		private void onLoaded(GameObject template, object userData)
		{
			if (template == null)
			{
				Engine.Logger.Crash("CreateObject: no prefab " + m_url);
				return;
			}
			GameObject obj = (GameObject)Object.Instantiate(template, m_position, m_rotation);
			if (m_lutIndex != 0)
			{
				UnityUtils.SetLUT(obj, m_lutIndex);
			}
			if (m_onCreated != null)
			{
				m_onCreated(obj);
			}
		}
	}
}
