using utils;

/// <summary>
/// The environments (the servers) the client talks to. This client names them by fixed addresses
/// (the setting GAME_URL_MAP points them at this machine), so there is nothing to choose: the job
/// completes at once, and the jobs that depend on it may start.
/// </summary>
public class InitEnvironments : BatchJob
{
	public override void Perform()
	{
		OnComplete();
	}
}
