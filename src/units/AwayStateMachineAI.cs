/*
 * State-machine AI that reads its machine name from the template's away entry and switches to
 * destroyed when killed.
 */
namespace units
{
	public class AwayStateMachineAI : StateMachineAI
	{
		public AwayStateMachineAI ()
		{
		}

		protected override string getStateMachineName(settings.ObjectTemplate template) {
			return template.AwayStateMachine;
		}

		public virtual void Killed() {
			StateMachine.setState( "destroyed" );
		}
	}
}
