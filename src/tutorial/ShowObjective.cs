using UnityEngine;
using utils;

namespace tutorial
{
	/// <summary>
	/// The tutorial's objective panel ("TutorialObjectives", the prefab holds the objective): once
	/// it has been on screen for SHOW_SECONDS the handler is called. The panel stays, among the
	/// sequence's Objectives, until the sequence's executer goes.
	/// </summary>
	public class ShowObjective : MonoBehaviour
	{
		public delegate void OnEvent();

		public const float SHOW_SECONDS = 2f;

		private OnEvent m_onComplete;
		private float m_time;

		public static ShowObjective Create(OnEvent onComplete)
		{
			GameObject obj = NGUIUtils.Create("UI/Game/TutorialObjectives", NGUIUtils.ANCHOR_WINDOWS);
			obj.name = "TutorialObjectives";
			Objectives.Add(obj);
			ShowObjective show = obj.AddComponent<ShowObjective>();
			show.m_onComplete = onComplete;
			return show;
		}

		private void Update()
		{
			if (m_onComplete == null)
			{
				return;
			}
			m_time += Time.deltaTime;
			if (m_time >= SHOW_SECONDS)
			{
				// Called once only.
				OnEvent onComplete = m_onComplete;
				m_onComplete = null;
				onComplete();
			}
		}
	}
}
