/*
 * Shows a one-time intro message when certain base objects raise WorldDispatcher's OnShowWarton.
 * Each object's template is reduced to its upgrade-matrix root and mapped to a tutorial id. If
 * that id is unfinished, it is marked complete and a one-step ShowText sequence is scheduled.
 * IsDone applies the same mapping to say whether an object's intro is already done.
 */
using System;
using System.Collections.Generic;
using Engine;
using settings;
using UnityEngine;
using world;

namespace tutorial
{
	public class TutorialClickHandler
	{
		/// <summary>
		/// Keys are upgrade-matrix root template names, and values are tutorial ids checked and
		/// completed in the home player's TutorialData.
		/// </summary>
		private static readonly Dictionary<string, int> idMapping = new Dictionary<string, int>{
			{ "MainHull", 9 },
			{ "extractor01", 10 },
			{ "dock01", 11 },
			{ "turret02_01", 12 }
		};
		
		public TutorialClickHandler()
		{
			Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
			// Subscribes only while at least one of the four mapped ids is unfinished, so a player
			// who has finished them all gets no handler.
			if(!player.TutorialData.isDone(9) || !player.TutorialData.isDone(10) || !player.TutorialData.isDone(11) || !player.TutorialData.isDone(12))
				world.WorldDispatcher.instance.OnShowWarton += onShowWarton;
		}
		
		public static bool IsDone(int id)
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			StoredDataModule module = entry.obj.GetComponent<StoredDataModule>();
			string templateRoot = settings.UpgradeMatrix.getRoot(module.Template);
			if( idMapping.ContainsKey(templateRoot) )
			{
				Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
				return player.TutorialData.isDone(idMapping[templateRoot]);
			}
			// Objects whose root template is not mapped count as done.
			return true;
		}
		
		public void dispose()
		{
			if(world.WorldDispatcher.instance.OnShowWarton != null)
				world.WorldDispatcher.instance.OnShowWarton -= onShowWarton;
		}
		
		private void onShowWarton(int id)
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			if( entry != null )
			{
				StoredDataModule module = entry.obj.GetComponent<StoredDataModule>();
				string templateRoot = settings.UpgradeMatrix.getRoot(module.Template);
				if( idMapping.ContainsKey(templateRoot) )
				{
					Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
					if( !player.TutorialData.isDone(idMapping[templateRoot]) )
					{
						// Completing the id before the text is shown means a later show of the
						// same template does nothing.
						player.TutorialData.complete( idMapping[templateRoot], false );
						
						Dictionary<string,string> messages = new Dictionary<string, string>{
							{ "MainHull", "tutorial:baseIntro2" },
							{ "extractor01", "tutorial:baseIntro3" },
							{ "dock01", "tutorial:baseIntro4" },
							{ "turret02_01", "tutorial:baseIntro5" }
						};
						
						Dictionary<string, object> textData = new Dictionary<string, object>{
							{ "Text", messages[templateRoot] },
							{ "Seconds", 10 },
							{ "Skippable", true },
							{ "HideHud", true },
							{ "BlockTouch", true }
						};
						
						settings.TutorialSequences.SequenceTemplate sequence = new settings.TutorialSequences.SequenceTemplate();
						sequence.Actions = new List<Action>{
							new ShowText(textData)
						};
						// The sequence runs after a 0.1 second callback and executes with the
						// mapped tutorial id.
						Engine.ProcessManager.instance.addCallback(0.1f, delegate(object _data)
						{
							sequence.execute(idMapping[templateRoot]);
						});
					}
				}
			}
		}
	}
}
