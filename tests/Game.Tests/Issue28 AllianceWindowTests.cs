using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The alliance window left open by a scene change, as a member's base visited from its card leaves it.
	public partial class StartTests
	{
		[Fact]
		public void AnAllianceWindowThatASceneChangeDestroysNoLongerHearsTheAllianceChange()
		{
			Boot(HomeBaseShown);
			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			Dictionary<string, object> record = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)record["data"])["player"];
			player["cr"] = 3;
			player["p"] = 0;
			File.WriteAllText(file, MiniJSON.Json.Serialize(record));
			Boot(HomeBaseLoaded);
			Run("click Button Alliance", "frames 30", "click Tab Create", "type Alliance Name Input Iron Wolves", "click Button Create", "wait 2");
			Assert.Equal("Iron Wolves", Label("Label Alliance"));

			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			EngineHost.RunFrames(2);
			world.alliance.Alliance.onAllianceChanged?.Invoke();
		}
	}
}
