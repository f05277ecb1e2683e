/*
 * Builds the away player's state from a dictionary blob, reading meta data, inbox transactions,
 * upgrade inventory, boosts and rating each only when its key is present. Wall templates are
 * resolved once per upgrade root against the loaded inventory, and getWallTemplate reads them
 * back. After all sections load, updateFromInbox runs, and init finishes by making sure Meta is
 * not null. The Rating setter discards any value, so the rating can only come from the blob.
 */
using System;
using System.Collections.Generic;

using U = UnityEngine;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using utils;
	

	namespace world
{
	/*****************************************************************************************/                          
	/***                        	 AWAY PLAYER                                	           ***/
	/*****************************************************************************************/   
	public class AwayPlayer : Player
	{
		private metaMap.MetaData 			m_meta;
		private BoostData				m_boosts;
		private TransactionData			m_transactionData;
		/// <summary>
		/// Maps a wall upgrade root to the template resolved for this player's inventory; it is
		/// filled only when the blob has an "i" key, so getWallTemplate throws KeyNotFoundException
		/// for any root not added here.
		/// </summary>
		private	Dictionary<string, string> m_wallTemplates;
		private	Dictionary<string, Object> m_inventory;

		private int						m_rating;

		/********************************************************************************/
		public AwayPlayer() : base()
		{
			
		}

		/********************************************************************************/
		protected override void init (object blob)
		{
			base.init (blob);

			// These three are created before the null-blob check, so they exist even when no blob
			// is given; m_inventory, by contrast, stays null without an "i" key.
			m_wallTemplates = new Dictionary<string, string>();
			m_transactionData = new TransactionData();
			m_boosts = new BoostData();
			
			if (blob != null)
			{
				Dictionary<string, Object> p = (Dictionary<string, Object>)blob;
				
				// deal with meta
				if (p.ContainsKey("m"))								
				{
					m_meta = new metaMap.MetaData(this, p["m"],UserSerialization.ELocation.Away);
				}

				// inbox
				if (p.ContainsKey(PLAYER_INBOX))								
				{
					m_transactionData.load(p[PLAYER_INBOX]);
				}
				
				// upgrade inventory
				if (p.ContainsKey("i"))							
				{
					m_inventory = (Dictionary<string, object>)p["i"];
					// Many wall templates can share one root, and the ContainsKey check means each
					// root is resolved only once against the inventory.
					foreach(KeyValuePair<string, settings.ObjectTemplate> template in settings.ObjectTemplate.Templates)
					{
						if (template.Value.isWall())
						{
							string root = settings.UpgradeMatrix.getRoot(template.Key);		// this gives the upgraded version
							if (!m_wallTemplates.ContainsKey(root))
							{
								m_wallTemplates[root] = settings.UpgradeMatrix.getWallTemplate(root, m_inventory);			// this gives the upgraded version
							}
						}
					}
				}
				
				// boosts
				if (p.ContainsKey("b"))
				{
					m_boosts.load(p["b"]);
				}

				// rating
				if (p.ContainsKey(PLAYER_RATING))
				{
					// Parsing the ToString form accepts the rating whether the blob holds it as a
					// number or a string; non-numeric text makes Parse throw.
					m_rating = System.Int32.Parse(p[PLAYER_RATING].ToString());
				}

				// Runs only when a blob was given, and only after every section above has been
				// loaded.
				updateFromInbox(UserSerialization.ELocation.Away);				// vital for newly minted base!
			}

			if (m_meta == null)
			{
				m_meta = new metaMap.MetaData();											// away player can't be null
			}

		}




		/********************************************************************************/
		/***			PROPERTIES															***/
		/********************************************************************************/
		public override metaMap.MetaData Meta
		{
			get { return m_meta; }
			set { m_meta = value; }
		}
		
		public override TransactionData Transactions
		{
			get { return m_transactionData; }
			set { m_transactionData = value; }
		}
		
		public override int Rating
		{
			get { return m_rating; }
			// Assignments are ignored, so the value read in init stays in place.
			set { }
		}


		
		/********************************************************************************/
		public override string getWallTemplate(string root)
		{
			return m_wallTemplates[root];
		}

		
		/********************************************************************************/
		public override BoostData Boosts
		{
			get { return m_boosts; }
		}

		/// <summary>
		/// Returns 0 when there is no inventory or no such item; Convert.ToInt32 accepts whatever
		/// boxed numeric type the blob holds.
		/// </summary>
		public override int inventoryCount(string item)
		{
			if (m_inventory != null && m_inventory.ContainsKey(item))
				return Convert.ToInt32(m_inventory[item]);
			return 0;
		}

		
	}
}
