using daltezo.chat;
using utils;

/// <summary>
/// Connects the chat with the session's chat account, which InitCYTATEC sets.
/// </summary>
public class InitChatSystem : BatchJob {

	public InitChatSystem () : base () {
		AddDependency (typeof (InitCYTATEC));
	}

	public override void Perform() {
		ChatController.Instance.Connect();
		// The game goes on whether the chat is reached or not.
		OnComplete();
	}
}
