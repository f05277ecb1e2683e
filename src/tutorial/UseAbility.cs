/*
 * Waits for the player to use an ability on enough targets. Init adds a TutorialAbilityIdle layer,
 * opens a tutorial screen, sets MIN_TARGETS to 4, subscribes to the ability used, canceled and
 * toggled events, and highlights the first button in the Abilities UI Grid. update returns true
 * once an ability reaches MIN_TARGETS or the screen closes, while a cancel or too few targets
 * restarts the prompt. deinit unsubscribes, resets the statics and destroys the screen and
 * highlight.
 */
using System;
using System.Collections.Generic;
using combat;
using combat.phase;
using Engine;
using settings;
using tutorial;
using UnityEngine;
using utils;
using world;
using world.tutorial;

namespace tutorial
{
	public class UseAbility : Action
	{
		private TutorialScreenController m_tutorialScreenController = null;
		private GameObject m_screen = null;
		private GameObject m_highlight = null;
		private GameObject m_button = null;
		private float m_highlightTimeout = 0;
		private bool m_done = false;
		
		public UseAbility( Dictionary<string, object> data) : base (data)
		{
		}
		
		public override void init()
		{
			base.init();
			
			LayerManager.Current.addLayer( new TutorialAbilityIdle() );
			
			m_tutorialScreenController = TutorialScreenController.Create(false, false, Localizer.lookup("tutorial:useAbility"), "Top Left", new Vector3(0,0,0), onScreenClosed);
			m_screen = m_tutorialScreenController.gameObject;
			m_tutorialScreenController.NoTap = true;
			
			// onAbilityUsed compares hit counts against this value, and deinit restores it to -1.
			TutorialManager.MIN_TARGETS = 4;
			
			m_done = false;
			TutorialManager.OnAbilityUsed += onAbilityUsed;
			TutorialManager.OnAbilityCanceled += onAbilityCanceled;
			CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;
			
			GameObject abilities = GameObject.Find("Abilities");
			Transform grid = UnityUtils.getTransform(abilities, "UI Grid");
			m_button = grid.GetChild(0).gameObject;
			m_highlight = m_button.highlightButton();
			// The highlight stays hidden until onActivateHighlight runs, so it appears 0.75
			// seconds into the step.
			m_highlight.SetActive(false);
			ProcessManager.instance.addCallback( 0.75f, onActivateHighlight );
		}
		
		public override bool update( float time )
		{
			base.update(time);
			return m_done;
		}
		
		private void onActivateHighlight(object data)
		{
			if( m_highlight != null )
				m_highlight.SetActive(true);
		}
		
		private void onAbilityUsed(object data1, object data2, object data3, object data4)
		{
			// data1 must box an int target count. For example, 3 hits gives 3 < 4 and restarts
			// with the useAbility2 text, while 4 hits completes the step.
			int count = (int)data1;
			if( count >= TutorialManager.MIN_TARGETS )
			{
				m_done = true;
			}
			else
			{
				restart("tutorial:useAbility2");
			}
		}
		
		private void onAbilityCanceled(object data)
		{
			restart("tutorial:useAbility");
		}
		
		private void restart(string locale)
		{
			// The old highlight is destroyed before a new one is made, so only one stays on the
			// button.
			if(m_highlight != null)
			{
				GameObject.Destroy(m_highlight);
				m_highlight = null;
			}
			m_tutorialScreenController.abilityRestart( locale );
			m_highlight = m_button.highlightButton();
		}
		
		private void onAbilityToggled( int id, object data )
		{
			m_tutorialScreenController.SwipeTimeout = Tutorial.AbilitySwipeAnimDelay;
			GameObject.Destroy(m_highlight);
			m_highlight = null;
		}
		
		private void onScreenClosed()
		{
			// Closing the screen also ends the step, and clearing the references keeps deinit from
			// destroying the screen again.
			m_screen = null;
			m_tutorialScreenController = null;
			m_done = true;
		}
		
		public override void deinit()
		{
			base.deinit();
			
			TutorialBattle.ACTIVE = false;
			
			TutorialManager.MIN_TARGETS = -1;
			
			TutorialManager.OnAbilityUsed -= onAbilityUsed;
			TutorialManager.OnAbilityCanceled -= onAbilityCanceled;
			CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;
			
			if( m_screen != null )
			{
				GameObject.Destroy(m_screen);
				m_screen = null;
			}
			
			if(m_highlight != null)
			{
				GameObject.Destroy(m_highlight);
				m_highlight = null;
			}
			
			m_button = null;
		}
	}
}
