using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using utils;
using world;
using Xunit;

namespace Game.Tests
{
	// The strings of the screens the jobs reach, as the program loads them at its start.
	public partial class StartTests
	{
		// Every key that the screens' files look up by a literal name ("ns:key", or the namespace and the
		// key apart, a prefix that the code completes aside) resolves; a part's critical hits name their multiplier and a rig's state reads as text.
		[Fact]
		public void TheReachedScreensFindEveryStringTheyLookUpByName()
		{
			Boot(HomeBaseShown);
			string src = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(src, "src", "Game.csproj")))
			{
				src = Path.GetDirectoryName(src);
			}
			Regex key = new Regex("\"(ui|notices|meta|objects|alliances|merit|components|resources|internal):([A-Za-z0-9_]+)\"(?!\\s*\\+)|Localizer\\.(?:lookup|exists)\\(\\s*\"([a-z]+)\",\\s*\"([A-Za-z0-9_]+)\"(?!\\s*\\+)");
			List<string> missing = new List<string>();
			foreach (string file in new[] { "world/StoreController.cs", "world/ui/UpgradeInfoController.cs", "world/ui/UpgradeRankLayer.cs",
				"UI/JoinFlowHelper.cs", "world/ui/InviteDirect.cs", "world/alliance/Alliance.cs", "InboxController.cs",
				"world/ui/mechbay/RigStats.cs", "world/ComponentUtils.cs", "world/ui/ComponentInfoLayer.cs", "settings/MechTemplate.cs" })
			{
				foreach (string line in File.ReadAllLines(Path.Combine(src, "src", file)))
				foreach (Match m in key.Matches(line.TrimStart().StartsWith("//") ? string.Empty : line))
				{
					string table = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value;
					string name = m.Groups[1].Success ? m.Groups[2].Value : m.Groups[4].Value;
					if (!Localizer.exists(table, name))
					{
						missing.Add(file + ": " + table + ":" + name);
					}
				}
			}
			Assert.Empty(missing);

			List<string> crits = new List<string>();
			foreach (ComponentUtils.Stat stat in ComponentUtils.getStats(settings.ComponentTemplate.ComponentTemplates["laser01"], new Mech { Template = settings.MechTemplate.getTemplate("mech01_01") }))
			{
				if (stat.Index == ComponentUtils.WeaponCritical)
				{
					crits.Add(stat.Name);
				}
			}
			Assert.Equal(new[] { "Critical hit x2", "Critical hit x1.5" }, crits);
			Assert.Equal("Damaged", settings.Settings.getHealthStateName(0.5f));
		}

		// At the locked rank the command rank screen opens and its button says the next rank is not open.
		[Fact]
		public void TheCommandRankScreenAtTheLockedRankSaysTheNextRankIsLocked()
		{
			BootPastTheBuildMenu("[5000,5000,500]", 4);
			HostProgram.Execute("click HUD/CommandRank Button", TextWriter.Null);
			EngineHost.RunFrames(5);
			HostProgram.Execute("click CommandRanks(Clone)/Button", TextWriter.Null);
			EngineHost.RunFrames(30);
			Assert.Equal("Rank locked", Label("Label Header", "AlertItem(Clone)"));
		}
	}
}
