namespace combat
{
	/// <summary>
	/// Hub of combat events; handlers subscribe to the public delegates and the combat phases raise them.
	/// </summary>
	public class CombatDispatcher
	{
		public static CombatDispatcher instance = new CombatDispatcher();

		public delegate void onEvent();

		public onEvent OnCombatStart;
		public onEvent OnCombatComplete;
	}
}
