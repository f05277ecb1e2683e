// Stand-in for the game's server: the players' accounts and saved state, one file a player in the
// players folder (<id>.json): id, name, password, dates, linked platform ids, and "data", the blob
// that UserSerialization.load reads ({player, world, meta}). A new player's data is a copy of
// StartingPlayer.json beside the stand-in (the config's startingObjects as the home base, and the
// starting resources and rating, the config's RatingStartingAmount, and "it", a bit for each of the
// config's tutorial InitialTargets not yet won); real players are numbered from 10000, the ids below
// are bases of their own (the tutorial's targets, from Outpost.json). Records that players share (alliances, zone wars, transfer codes) are kept
// one file each in a folder of their kind under the players folder (<kind>/<id>.json).
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
	public sealed class Players
	{
		readonly string m_folder;
		readonly string m_startingFile;

		public Players(string folder, string startingFile)
		{
			m_folder = folder;
			m_startingFile = startingFile;
		}

		public Dictionary<string, object> Create(string password)
		{
			int id = 10000;
			foreach (string file in Directory.GetFiles(m_folder, "*.json"))
			{
				int used;
				if (int.TryParse(Path.GetFileNameWithoutExtension(file), out used) && used >= id)
				{
					id = used + 1;
				}
			}
			long now = Now();
			Dictionary<string, object> player = new Dictionary<string, object>
			{
				{ "id", (long)id },
				{ "name", "Commander " + id },
				{ "password", password },
				{ "date_created", now },
				{ "date_modified", now },
				{ "data", Json.Parse(File.ReadAllText(m_startingFile)) },
			};
			Save(player);
			return player;
		}

		// The player of that id; null when there is none.
		public Dictionary<string, object> Load(int id)
		{
			string file = Path.Combine(m_folder, id + ".json");
			return File.Exists(file) ? (Dictionary<string, object>)Json.Parse(File.ReadAllText(file)) : null;
		}

		// The bases below the real players' ids (the tutorial's targets): each a base of its own, made
		// from Outpost.json beside the starting data (a command ship and its two resource structures
		// within the rig's reach of the deploy zone, a turret beyond it); null for a real player's id.
		public Dictionary<string, object> Outpost(int id)
		{
			return id < 10000 ? new Dictionary<string, object>
			{
				{ "id", (long)id }, { "name", "Outpost " + id },
				{ "data", Json.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(m_startingFile), "Outpost.json"))) },
			} : null;
		}

		public List<Dictionary<string, object>> All()
		{
			List<Dictionary<string, object>> all = new List<Dictionary<string, object>>();
			foreach (string file in Directory.GetFiles(m_folder, "*.json"))
			{
				all.Add((Dictionary<string, object>)Json.Parse(File.ReadAllText(file)));
			}
			return all;
		}

		public void Save(Dictionary<string, object> player)
		{
			player["date_modified"] = Now();
			// Written beside it, then moved over it: a host that quits mid-write leaves the last whole file.
			string file = Path.Combine(m_folder, player["id"] + ".json");
			File.WriteAllText(file + ".tmp", Json.Write(player));
			File.Move(file + ".tmp", file, true);
		}

		// The shared record of that kind and id; null when there is none.
		public Dictionary<string, object> LoadRecord(string kind, string id)
		{
			string file = Path.Combine(m_folder, kind, id + ".json");
			return File.Exists(file) ? (Dictionary<string, object>)Json.Parse(File.ReadAllText(file)) : null;
		}

		public List<Dictionary<string, object>> Records(string kind)
		{
			List<Dictionary<string, object>> all = new List<Dictionary<string, object>>();
			string folder = Path.Combine(m_folder, kind);
			foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
			{
				all.Add((Dictionary<string, object>)Json.Parse(File.ReadAllText(file)));
			}
			return all;
		}

		// Keeps the record under its id; a record saved as null is dropped.
		public void SaveRecord(string kind, string id, Dictionary<string, object> record)
		{
			string file = Path.Combine(m_folder, kind, id + ".json");
			if (record == null)
			{
				File.Delete(file);
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, Json.Write(record));
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
