namespace units
{
	/// <summary>
	/// State machine AI of a structure on the player's own base: its machine is the template's
	/// HomeStateMachine.
	/// </summary>
	public class HomeStateMachineAI : StateMachineAI
	{
		/// <summary>
		/// Set once at startup (UnitFactory.Init) so the class is kept for AddComponent by name.
		/// </summary>
		public static bool LINK_CHILD = false;

		public HomeStateMachineAI()
		{
		}

		protected override string getStateMachineName(settings.ObjectTemplate template)
		{
			return template.HomeStateMachine;
		}
	}
}
