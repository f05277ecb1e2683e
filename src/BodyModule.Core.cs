using Engine;

public partial class BodyModule
{
	/// <summary>
	/// The unit's AI, which keeps the current health and dies with the body. A structure that
	/// was given none uses the AI on its object.
	/// </summary>
	public UnitAI AI;

	partial void startCore()
	{
		if (AI == null)
		{
			AI = GetComponent<UnitAI>();
		}
	}

	partial void healthChanged()
	{
		if (AI != null)
		{
			AI.CurrentHealth = BaseHealth - Damage;
		}
	}

	partial void killed()
	{
		if (AI != null)
		{
			AI.Killed();
		}
		else
		{
			ObjectManager.instance.destroy(gameObject, false);
		}
	}
}
