/*
 * Holds static tutorial state: shared settings, event delegates that tutorial steps and modules
 * subscribe to, and a list of gameplay hints. TutorialExecuterSetHint builds a hint by class name
 * from its data and keeps it, and update forwards time to every hint. Dispose disposes of and
 * drops the hints, and Restart also clears the four event delegates.
 */
using System;
using System.Collections.Generic;
using Engine;
using settings;
using UI;
using UnityEngine;
using utils;

namespace world.tutorial
{
	public class TutorialManager
	{
		public static bool WAIT_FOR_SCREEN_CLOSE = false;
		/// <summary>
		/// The value is -1 when no ability step is running, and UseAbility sets it to 4 and back.
		/// </summary>
		public static int MIN_TARGETS = -1;
		public static OnDataEvent OnAbilityUsed = null;
		public static OnEvent OnAbilityCanceled = null;
		public static OnEvent OnStopPulsing = null;
		public static OnEvent OnDeploy = null;
		
		private static List<GamePlayHint> m_hints = null;
		
		public delegate void OnEvent(object data);
		public delegate void OnDataEvent(object data1, object data2, object data3, object data4);
		
		public static void Restart()
		{
			Dispose();
			OnAbilityUsed = null;
			OnAbilityCanceled = null;
			OnStopPulsing = null;
			OnDeploy = null;
		}
		
		public static void Dispose()
		{
			if(m_hints != null)
			{
				foreach( GamePlayHint hint in m_hints )
				{
					hint.dispose();
				}
				m_hints.Clear();
				m_hints = null;
			}
		}
		
		public static void update(float time)
		{
			if(m_hints != null)
			{
				foreach( GamePlayHint hint in m_hints )
				{
					hint.update(time);
				}
			}
		}
		
		public static bool allowCombatExit()
		{
			Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
			return player.TutorialData.isDone(14);
		}
		
		public static void TutorialExecuterSetHint(object data)
		{
			string type = settings.SettingsReader.getPossibleString(data as Dictionary<string, object>, "Class");
			// The Class value must name a GamePlayHint subclass in the world.tutorial namespace
			// that Type.GetType can resolve without an assembly name.
			System.Type t = System.Type.GetType("world.tutorial."+type);
			if(t == null)
				Logger.Crash("Unable to find gamePlayHint type " + type );
			if(m_hints == null)
				m_hints = new List<world.tutorial.GamePlayHint>();
			GamePlayHint hint = (GamePlayHint)Activator.CreateInstance(t);
			if(hint == null)
			{
				Logger.Crash("Unable to create gamePlayHint " + type );
			}
			else
			{
				hint.init(data);
				m_hints.Add(hint);
			}
		}
	}
}
