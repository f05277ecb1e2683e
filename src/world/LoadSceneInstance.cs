using combat;
using rendering;

namespace world
{
	/// <summary>
	/// Leaves the scene for another kind of scene: the home base (again, when it has to be
	/// rebuilt), a scout or visit of another base, the tutorial's fight, or the replay of a fight
	/// (CombatState.Replay). It sets the fight's
	/// mode where one is next and fades out into the scene.
	/// </summary>
	public class LoadSceneInstance
	{
		public enum ESceneType
		{
			World,
			ReloadWorld,
			Scout,
			Visit,
			TutorialCombat,
			Replay
		}

		public const string WORLD_SCENE = "WorldScene";
		public const string COMBAT_SCENE = "CombatScene";

		private const float FADE_TIME = 0.4f;

		public static void LoadScene(ESceneType type)
		{
			LoadScene(type, null);
		}

		public static void LoadScene(ESceneType type, settings.Tutorial.InitialTarget target)
		{
			switch (type)
			{
				case ESceneType.World:
				case ESceneType.ReloadWorld:
					CombatState.Location = 0;
					FullScreenFade.FadeOut(WORLD_SCENE, FADE_TIME, true);
					break;
				case ESceneType.Scout:
					CombatState.Mode = CombatState.EMode.Scout;
					FullScreenFade.FadeOut(COMBAT_SCENE, FADE_TIME, true);
					break;
				case ESceneType.Visit:
					CombatState.Mode = CombatState.EMode.Visit;
					FullScreenFade.FadeOut(COMBAT_SCENE, FADE_TIME, true);
					break;
				case ESceneType.TutorialCombat:
					if (target != null)
					{
						settings.Tutorial.setupCombat(target);
					}
					CombatState.Mode = CombatState.EMode.Live;
					FullScreenFade.FadeOut(COMBAT_SCENE, FADE_TIME, true);
					break;
				case ESceneType.Replay:
					CombatState.Mode = CombatState.EMode.Replay;
					FullScreenFade.FadeOut(COMBAT_SCENE, FADE_TIME, true);
					break;
			}
		}
	}
}
